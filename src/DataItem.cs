/// <summary>
/// Looks up item names by id with a linear scan of itemlist, falling back to a fixed placeholder
/// name when the id is absent.
/// </summary>
public class ItemDesc
{
	public int item_id;
	public string name;
}

public class daItem
{
	public ItemDesc[] itemlist;

	public daItem()
	{
	}

	public void clear()
	{
		itemlist = null;
	}

	private ItemDesc find(int id)
	{
		foreach( ItemDesc d in itemlist ) {
			if( d.item_id == id ) return d;
		}

		return null;
	}

	public string GetName(int id)
	{
		ItemDesc d = find(id);
		if( d == null ) return "此道具";
		return d.name;
	}
}

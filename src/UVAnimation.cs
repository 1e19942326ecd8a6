using UnityEngine;

public class UVAnimation : MonoBehaviour {

	// The tiling speed on x axis
	
	public float scrollSpeedU = -0.2f;
	// The tiling speed on y axis
	public float scrollSpeedV = 0.03f;
	// the target texture name
	public string targetName = "_MainTex";
	Material[] animatedMaterial;
	Vector2 offset;

	//초기화 함수
		public int targetId;

		void Start ()
		{
		// Materials are copied once, so targetId must be a valid index into this renderer's
		// materials.
		animatedMaterial = renderer.materials;
		}
	
	//업데이트 함수
		void FixedUpdate () {
	    
	    // move offset based on speed and time
	   
		offset.x = Time.time * scrollSpeedU % 1;
		// The modulo keeps each offset between -1 and 1 while time grows; with speed -0.2 the U
		// offset returns to 0 every 5 seconds.
		offset.y =  Time.time * scrollSpeedV % 1;
		animatedMaterial[targetId].SetTextureOffset (targetName, offset);
	}
}

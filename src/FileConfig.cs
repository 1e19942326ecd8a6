/*
 * Get returns the given default for every name, and the constructor ignores its argument.
 */
using System;

public class FileConfig
{
	public FileConfig(string tmp) {
	}

	public Type Get<Type>(string name, Type default_value) { return default_value;}
}

/*
 * Property attribute that stores a database name for the field it marks.
 */
using UnityEngine;

public class DatabaseEntryAttribute : PropertyAttribute
{
	public string database;

	public DatabaseEntryAttribute(string db)
	{
		this.database = db;
	}
}

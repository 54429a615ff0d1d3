using System;
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace SQLite
{

	[Flags]
	public enum CreateFlags
	{
		/// <summary>
		/// Use no implicit primary key or indexes.
		/// </summary>
		None = 0x000,

		/// <summary>
		/// Use implicit primary key named 'Id' for classes that don't contain a property marked with [PrimaryKey]
		/// </summary>
		ImplicitPK = 0x001,

		/// <summary>
		/// Use implicit indexes for properties ending in 'Id' for classes that don't contain a property marked with [Indexed]
		/// </summary>
		ImplicitIndex = 0x002,

		/// <summary>
		/// Use implicit primary key named 'Id' for classes that don't contain a property marked with [PrimaryKey] and
		/// implicit indexes for properties ending in 'Id' for classes that don't contain a property marked with [Indexed]
		/// </summary>
		AllImplicit = 0x003,
			
		/// <summary>
		/// Make 'Id' properties auto incrementing. Must be used with ImplicitPK or AllImplicit.
		/// </summary>
		AutoIncPK = 0x004
	}
		
	[Flags]
	public enum SQLiteOpenFlags
	{
		ReadOnly = 0x00000001,          // Open the database in read-only mode. If the database does not already exist, an error is returned.
		ReadWrite = 0x00000002,         // Open the database for reading and writing. If the database does not already exist, an attempt is made to create it.
		Create = 0x00000004,            // Open the database for reading and writing, and create it if it does not already exist.
		NoMutex = 0x00008000,           // Causes the database connection to be opened with the "Multi-thread" threading mode, in which SQLite library will allow only a single thread to use the object at a time.	
		FullMutex = 0x00010000,         // Causes the database connection to be opened with the "Serialized" threading mode, in which the SQLite library will allow multiple threads to access the object at the same time.
		SharedCache = 0x00020000,       // Open the database in a shared cache mode.
		PrivateCache = 0x00040000,      // Open the database without shared cache mode.
		ProtectionComplete = 0x00100000,// iOS only.
		ProtectionCompleteUnlessOpen = 0x00200000, // iOS only.
		ProtectionCompleteUntilFirstUserAuthentication = 0x00300000, // iOS only.
		ProtectionNone = 0x00400000// iOS only.
	}

}

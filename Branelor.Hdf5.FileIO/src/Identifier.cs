/*
 * Identifies a stored object by a type name and Guid plus an instance name and Guid. Write stores
 * the four values as string attributes with "ID." keys, and Read restores them from the same keys.
 * The two Copy methods either overwrite this instance from another one or return a new instance
 * with the same values.
 */
using System;


namespace Branelor.Hdf5.FileIO
{
	[Serializable]
	public class Identifier
	{
		public string Type { get; set; }
		public Guid TypeID { get; set; }

		public string Instance { get; set; }
		public Guid InstanceID { get; set; }

		/// <summary>
		/// Starts with empty strings and Guid.Empty until values are set or read.
		/// </summary>
		public Identifier()
		{
			Type = "";
			TypeID = Guid.Empty;

			Instance = "";
			InstanceID = Guid.Empty;
		}

		public Identifier(string type, Guid typeID, string instance, Guid instanceID)
		{
			Type = type;
			TypeID = typeID;
			Instance = instance;
			InstanceID = instanceID;
		}

		/// <summary>
		/// Copies values from source into this instance; a null source throws
		/// NullReferenceException.
		/// </summary>
		public void Copy(Identifier source)
		{
			Type = source.Type;
			TypeID = source.TypeID;
			Instance = source.Instance;
			InstanceID = source.InstanceID;
		}

		public Identifier Copy()
		{
			return new Identifier()
			{
				Type = this.Type,
				TypeID = this.TypeID,

				Instance = this.Instance,
				InstanceID = this.InstanceID,
			};
		}

		public void Write<T>(T obj) where T : IHasAttributes
		{
			obj.Attributes.Add<string>("ID.Type", Type);
			obj.Attributes.Add<string>("ID.TypeID", TypeID.ToString());
			obj.Attributes.Add<string>("ID.Instance", Instance);
			obj.Attributes.Add<string>("ID.InstanceID", InstanceID.ToString());
		}

		public void Read<T>(T obj) where T : IHasAttributes
		{
			// All four attributes must be present, or none of the values is changed and
			// Hdf5MissingIdentifierException is thrown.
			if(obj.Attributes.Exists("ID.Type")
			   && obj.Attributes.Exists("ID.TypeID")
			   && obj.Attributes.Exists("ID.Instance")
			   && obj.Attributes.Exists("ID.InstanceID"))
			{

				Type = (string)obj.Attributes["ID.Type"].Value;
				// Guid.Parse throws FormatException if a stored Guid string is malformed.
				TypeID = Guid.Parse((string)obj.Attributes["ID.TypeID"].Value);
				Instance = (string)obj.Attributes["ID.Instance"].Value;
				InstanceID = Guid.Parse((string)obj.Attributes["ID.InstanceID"].Value);
			}
			else
			{
				throw new Hdf5MissingIdentifierException("Missing identifier attributes");
			}
		}
	}
}

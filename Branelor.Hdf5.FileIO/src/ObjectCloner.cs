using System;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;


namespace Branelor.Hdf5.FileIO
{
	/// <summary>
	/// Simple Deep-Cloner class for serializable objects
	/// </summary>
	public static class ObjectCloner
	{
		/// <summary>
		/// Deep-copies an object
		/// </summary>
		/// <typeparam name="T">Type of object</typeparam>
		/// <param name="source">Source</param>
		/// <returns>deep-copy of source</returns>
		public static T Clone<T>(T source)
		{
			// This check runs before the null test, so a non-serializable T throws even when
			// source is null.
			if(!typeof(T).IsSerializable)
			{
				throw new ArgumentException("The type must be serializable.", "source");
			}

			// Don't serialize a null object, simply return the default for that object
			if(Object.ReferenceEquals(source, null))
			{
				return default(T);
			}

			// Every object reachable from source must also be serializable, or Serialize throws.
			IFormatter lFormatter = new BinaryFormatter();
			Stream lStream = new MemoryStream();
			using(lStream)
			{
				lFormatter.Serialize(lStream, source);
				// Rewind so that Deserialize reads from the start of what was just written.
				lStream.Seek(0, SeekOrigin.Begin);
				return (T)lFormatter.Deserialize(lStream);
			}
		}
	}
}

using System;


namespace Branelor.Hdf5.FileIO
{
	public static class PathHelper
	{
		public static Hdf5Path Append(this Hdf5Path _path, string _childName)
		{
			if(_childName == null)
			{
				throw new ArgumentNullException("_childName");
			}

			// just adding something onto an empty path is basically just the child name without "/" in front
			if(_path == null || _path.FullPath == "/")
			{
				return new Hdf5Path(_childName);
			}

			string path = _path.FullPath;
			if(path.EndsWith("/"))
			{
				return new Hdf5Path(path + _childName);
			}

			return new Hdf5Path($"{path}/{_childName}");

		}
	}
}

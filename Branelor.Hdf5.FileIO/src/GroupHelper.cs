/*
 * Builds the in-memory tree of Hdf5Group and Hdf5Dataset objects from an open HDF5 file through
 * the P/Invoke bindings. PopulateChildrenObjects lists the link names under a parent group, then
 * calls GetObject on each name, and GetObject wraps datasets through DatasetHelper and groups
 * through Hdf5Group. Children are then attached to the parent through its IHasDatasets or
 * IHasGroups interface. CreateGroup and CreateGroupAddToList create a new group on disk, close its
 * handle, flush the file and return the wrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

using HDF.PInvoke;

using Branelor.DataStream;


namespace Branelor.Hdf5.FileIO
{
	internal static class GroupHelper
	{
		public static void PopulateChildrenObjects<T>(long _fileId, T _parentObject) where T : Hdf5Object
		{
			var groupNames = new List<string>();

			// open the parent group
			long groupId;
			// If the parent group cannot be opened, the method returns without adding anything.
			if((groupId = H5G.open(_fileId, _parentObject.Path.FullPath)) > 0)
			{
				// build a list of the names of the child objects within that group
				var idx = 0UL;
				var objectNameInfoList = new ArrayList();
				var pinnedObjectNameInfoList = GCHandle.Alloc(objectNameInfoList);

				// iterate through all the objects in that group - also collects name info about them
				H5L.iterate(groupId, H5.index_t.NAME, H5.iter_order_t.NATIVE, ref idx,
					(long grpId, IntPtr pNamePtr, ref H5L.info_t pLinkInfo, IntPtr pOpData) =>
					{
						// The callback only records names and returns 0, so iteration continues
						// over every link.
						var objectName = Marshal.PtrToStringAnsi(pNamePtr);
						groupNames.Add(objectName);

						return 0;
					}, (IntPtr)pinnedObjectNameInfoList);
				pinnedObjectNameInfoList.Free();

				// The group handle is closed before any child is opened; only the collected names
				// are used afterwards.
				H5G.close(groupId);

				foreach(string childObjectName in groupNames)
				{
					var newObject = GetObject(_fileId, _parentObject, childObjectName);
					if(newObject != null)
					{
						// A child is attached only when the parent implements the matching
						// interface; otherwise, and for object types other than datasets and
						// groups, it is dropped.
						if(newObject is Hdf5Dataset)
						{
							IHasDatasets hasDataSets = _parentObject as IHasDatasets;
							if(hasDataSets != null)
							{
								hasDataSets.Datasets.Add(newObject as Hdf5Dataset);
							}
						}
						else if(newObject is Hdf5Group)
						{
							IHasGroups hasGroups = _parentObject as IHasGroups;
							if(hasGroups != null)
							{
								hasGroups.Groups.Add(newObject as Hdf5Group);
							}
						}
					}
				}
			}
		}

		public static object GetObject(long _fileId, Hdf5Object _parent, string _objectName)
		{
			Hdf5Path childObjectPath = _parent.Path.Append(_objectName);
			object newObject = null;

			if(childObjectPath != null)
			{
				string fullPath = childObjectPath.FullPath;

				// retrieve info about the object
				H5O.info_t info = new H5O.info_t();
				// The object's type is taken from this info; the return value is not checked.
				H5O.get_info_by_name(_fileId, fullPath, ref info);

				long objectId;
				// Returns null when the object cannot be opened or is neither a dataset nor a
				// group.
				if ((objectId = H5O.open(_fileId, fullPath)) > 0)
				{
					//identify if dataset and create Hdf5Dataset instead
					if (info.type == H5O.type_t.DATASET)
					{
						newObject = DatasetHelper.LoadDataset(_fileId, objectId, fullPath);
					}

					// type = 0, group
					if (info.type == H5O.type_t.GROUP)
					{
						Hdf5Group childObject = new Hdf5Group(_fileId, objectId, fullPath) {FileId = _fileId};
						childObject.LoadChildObjects(); // iterate through all children
						newObject = childObject;
					}

					// The handle opened here is closed after the wrapper is built, whichever type
					// it was.
					H5O.close(objectId);
				}

			}

			return newObject;
		}

		public static Hdf5Group CreateGroupAddToList(NamedItemList<Hdf5Group> _groups, long _fileId, Hdf5Path _parentPath,
			string _name)
		{
			Hdf5Group newGroup = CreateGroup(_fileId, _parentPath, _name);
			if(newGroup != null)
			{
				_groups.Add(newGroup);
			}

			return newGroup;
		}

		public static Hdf5Group CreateGroup(long _fileId, Hdf5Path _parentPath, string _name)
		{
			Hdf5Path groupPath = _parentPath.Append(_name);

			// A failed create returns a non-positive id, and the method then returns null.
			long groupId = H5G.create(_fileId, groupPath.FullPath);
			if(groupId > 0)
			{
				Hdf5Group hdf5Group = new Hdf5Group(_fileId, groupId, groupPath.FullPath);
				H5G.close(groupId);

				// Flushes right after creation so the new group is written to the file.
				FileHelper.FlushToFile(_fileId);

				return hdf5Group;
			}

			return null;
		}
	}
}

/*
 * Builds three named properties describing the folder's product family, client name and ID. The
 * values come only from the FolderProps supplied at construction, so every occurrence passed to
 * GeneratePropertyList gets the same values.
 */
using System.Collections.Generic;
using MellaLor.ExtendedMapi.Business;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.ExtendedMapi.Helpers.PropertyGenerators
{
	class ProductPropertyGenerator : PropertyGenerator
	{
		private readonly FolderProps _folderProps;

		public ProductPropertyGenerator(FolderProps folderProps)
		{
			_folderProps = folderProps;
		}

		public override Property[] GeneratePropertyList(CalendarOccurrence occurrence, List<uint> propsToDelete, PersistentNamedPropertyManager propManager, bool getCall, byte[] folderClientId)
		{
			var evt = occurrence.Event;

			var props = new List<Property>();
			
			// Each definition comes from the named-property manager by ID and is then cloned with
			// its value. A Find that returns no definition would fail here before any property is
			// returned.
			props.AddRange(new List<Property>{
				propManager.Find(PropertyIDs.PR_PRODUCTFAMILY).Clone(_folderProps.CurrentProduct.ProductFamily.ToString()),
				propManager.Find(PropertyIDs.PR_FOLDERCLIENTNAME).Clone(_folderProps.ClientName),
				propManager.Find(PropertyIDs.PR_FOLDERCLIENTID).Clone(_folderProps.ID)
			});	

			return props.ToArray();
		}
	}
}

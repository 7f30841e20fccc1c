/*
 * Exposes an item's IOModel so that presenters can compare each other's models.
 */
using MellaLor.Utilities.ElvoLix.Files;

namespace MellaLor.ExplorerIntegration.Presenters {
	public interface IPresenterItem {

		#region Properties and Attributes

		IOModel Model { get; }

		#endregion

	}
}

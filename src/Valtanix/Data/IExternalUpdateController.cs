/*
 * Declares one read-only boolean, WantsExternalUpdates, for implementers to report.
 */
using UnityEngine;

namespace Valtanix.Data {
	public interface IExternalUpdateController {
		bool WantsExternalUpdates { get; }
	}
}

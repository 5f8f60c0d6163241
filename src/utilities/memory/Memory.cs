/*
 * Lazily works out once, and then caches, whether the device counts as low-memory: either its
 * reported system memory is below the threshold or it is running in the editor.
 */
using UnityEngine;

namespace alsanex.ralleria.utilities.memory
{
	public class Memory{

		private static bool _lowMemory;
		private static bool _ready = false;

		public static bool LowMemoryDevice {
			get {
				if (!_ready) {
					// approx 800mb

					_lowMemory = SystemInfo.systemMemorySize < 800 || Application.isEditor;
					_ready = true;
				}
				return _lowMemory;
			}
		}
	}
}

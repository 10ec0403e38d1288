/*
 * Logs the name of the calling method at info, warning or error level by reading the call stack.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class DebugLogExtension
	{
		public static void DebugLogMethodName()
		{
			// Skipping one frame makes frame 0 the method that called this helper; false skips
			// file and line lookup.
			var st = new StackTrace(1, false);
			var sf = st.GetFrame(0);
			Debug.Log(sf.GetMethod());
		}

		public static void DebugLogWarningMethodName()
		{
			var st = new StackTrace(1, false);
			var sf = st.GetFrame(0);
			Debug.LogWarning(sf.GetMethod());
		}

		public static void DebugLogErrorMethodName()
		{
			var st = new StackTrace(1, false);
			var sf = st.GetFrame(0);
			Debug.LogError(sf.GetMethod());
		}
	}
}

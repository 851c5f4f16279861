/*
 * Captures an error number, the game system it belongs to, and the source file and line of whoever
 * constructed it, then renders them as one compact colon-separated string. Module and LineNumber
 * come from the caller's stack frame and are only meaningful when debug symbols are available.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace TalreRia
{
	public struct ErrorCode
	{
		public ErrorCode(int code, GameSystem system = GameSystem.GAME_CLIENT) : this()
		{
			Code = code;
			System = system;

            var caller = new global::System.Diagnostics.StackFrame(1, true);
            Module = Path.GetFileNameWithoutExtension(caller.GetFileName());
            LineNumber = caller.GetFileLineNumber();
		}

		public int Code { get; private set; }
		public GameSystem System { get; private set; }
		public string Module { get; private set; }
		public int LineNumber { get; private set; }

		private int SystemId
		{
			get
			{
				return (int)System;
			}
		}

		private string ModuleId
		{
			get
			{
				// Keeps only uppercase letters: "CommerceService" becomes "CS"; no module gives
				// "-1".
				return string.IsNullOrEmpty(Module) ? "-1" : Regex.Replace(Module, "[^A-Z]", string.Empty);
			}
		}

		public override string ToString ()
		{
			return string.Format("{0}:{1}:{2}:{3}", Code, SystemId, ModuleId, LineNumber);
		}
	}
}

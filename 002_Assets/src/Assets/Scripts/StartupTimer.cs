/*
 * Empty logging hooks. The Conditional attribute drops every call, arguments included, unless
 * SPEW_STARTUPTIMELINE is defined.
 */
using System.Diagnostics;

public static class StartupTimer {
  [Conditional("SPEW_STARTUPTIMELINE")]
  public static void Log(string message) {
  }

  [Conditional("SPEW_STARTUPTIMELINE")]
  public static void LogStart(string message) {
  }

  [Conditional("SPEW_STARTUPTIMELINE")]
  public static void LogEnd(string message) {
  }
}

/*
 * Writes debug-level entries to the Android log under one fixed tag, formatted as label, colon and
 * value. The Conditional attribute removes every call, including its argument evaluation, when
 * DEBUG is undefined.
 */
using System;
using System.Diagnostics;

namespace Jalreza.XNA
{
  public static class Logger
  {
    private const string TAG = "Jalreza";

    [Conditional("DEBUG")]
    public static void Log(string label, object value)
    {
      Android.Util.Log.Debug(TAG, label + ": " + value);
    }

    [Conditional("DEBUG")]
    public static void Log(string label, string message)
    {
      Android.Util.Log.Debug(TAG, label + ": " + message);
    }

    [Conditional("DEBUG")]
    public static void Log(string label, Exception exc)
    {
      Android.Util.Log.Debug(TAG, label + ": " + exc);
    }
  }
}

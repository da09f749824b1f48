using UnityEngine;

/// <summary> Better log and math functions. </summary>
public static class Better {

  // The two functions below mirror the Unity log functions but help with format
  // For example use Better.Log("3 + 4 = %", 3 + 4); will log "3 + 4 = 7"
  // This allows you to not have the ugly combining of strings and numbers that is common

  /// <summary> Returns the formatted version of the log object. </summary>
  public static string Format(object logObj, params object[] replaces) {
    // Non-string objects ignore replaces entirely; a null logObj yields an empty string.
    if(!(logObj is string))
      // If the log is not a string then just return the simple string version of the object
      return logObj + "";
    string log = (string) logObj;
    // Replace any of the %s
    if(replaces.Length > 0) {
      // Build a new log where all %s are replaced, unless escaped with a preceeding !
      string newLog = "";
      int replacesIndex = 0; // Index in replaces of replace to use if encountered
      bool notEscaped = true; // False if the current character is preceded by a !
      bool requestedTooFewParameters = false; // If there were more %s than parameters
      // A '!' is kept in the output and only escapes the very next character; the final Replace
      // then drops the '!' from each "!%". E.g. "a!%b" stays "a!%b" here, then becomes "a%b".
      foreach(char c in log) {
        string toAppend = c.ToString();
        if(c == '!')
          notEscaped = false;
        else {
          // A % with no parameter left is kept as a literal %.
          if(c == '%' && notEscaped)
            if(replacesIndex < replaces.Length)
              // Replace the % with the next item
              toAppend = replaces[replacesIndex++] + "";
            else
              requestedTooFewParameters = true;
          // In all cases reset notEscaped
          notEscaped = true;
        }
        // Add the string we decided on
        newLog += toAppend;
      }
      log = newLog;
      // These warnings pass no parameters, so their Format call skips this block and cannot
      // recurse.
      if(requestedTooFewParameters)
        LogWarning("You didn't pass enough parameters to replace all instances of '%'.");
      if(replacesIndex < replaces.Length)
        LogWarning("You passed too many parameters, some will not be included in the log message.");
    }
    // Finally replace any !% with just %
    return log.Replace("!%", "%");
  }

  /// <summary> Logs a message to the console. </summary>
  public static void Log(object log, params object[] replaces) {
    Debug.Log(Format(log, replaces));
  }

  /// <summary> Logs an error to the console. </summary>
  public static void LogError(object log, params object[] replaces) {
    Debug.LogError(Format(log, replaces));
  }

  /// <summary> Logs a warning to the console. </summary>
  public static void LogWarning(object log, params object[] replaces) {
    Debug.LogWarning(Format(log, replaces));
  }

  /// <summary> Returns the absolute difference beween two numbers. </summary>
  public static float Difference(float x, float y) {
    // E.g. Difference(3, 7) = 7 - 3 = 4, the same as Difference(7, 3).
    return Mathf.Max(x, y) - Mathf.Min(x, y);
  }

  /// <summary> Returns the absolute difference beween two numbers. </summary>
  public static int Difference(int x, int y) {
    return Mathf.Max(x, y) - Mathf.Min(x, y);
  }
}

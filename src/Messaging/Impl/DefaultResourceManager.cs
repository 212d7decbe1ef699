/*
 * Supplies a fixed set of message strings from an in-memory table, bypassing resource files.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Resources;

namespace BrireRen.Talvovio.Messaging.Impl
{
  [ExcludeFromCodeCoverage]
  class DefaultResourceManager : ResourceManager
  {
    private IDictionary<string, string> _strings = new Dictionary<string, string>();

    public DefaultResourceManager()
    {
      _strings["session.error.connect.disposed"] = "Cannot Connect an already disposed session";
    }

    public override string GetString(string name)
    {
      // An unknown key returns null instead of falling back to the base ResourceManager lookup.
      if (_strings.ContainsKey(name))
      {
        return _strings[name];
      }
      return null;
    }
  }
}

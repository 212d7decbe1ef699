using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging.Native;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging
{
  /// <summary>
  /// Inherits IProperties to not only bring the properties data to the table, but to also bring features such as iterator, cloneable, and methods like removal and clearing.
  ///</summary>
  [Serializable()]
  public class ContextProperties : BaseProperties
  {
    /// <summary>
    /// The constructor writes these defaults into the map, so MaxSessions and MaxFlows can be read
    /// before they are set.
    /// </summary>
    private const int TalvovioContextDefaultMaxSessions = 1;
    private const int TalvovioContextDefaultMaxFlows = 100;

    /// <summary>
    /// Storage keys are the names of these members through ToString, so renaming a member changes
    /// the stored key.
    /// </summary>
    internal enum CSDKPROPERTY
    {
      CONTEXT_MAX_SESSIONS = 0,
      CONTEXT_MAX_FLOWS = 1,
      CONTEXT_CREATE_THREAD = 2,
      CONTEXT_TIME_RES_MS = 3,
      CONTEXT_INTER_THREAD_PROTOCOL = 4,
    }

    ///<summary>The ContextProperties constructor, these properties can be passed to ContextFactory.CreateContext to create a context.</summary>
    public ContextProperties()
    {
      // These values are set here so their getters can cast without running into a missing key.
      this.MaxSessions = TalvovioContextDefaultMaxSessions;
      this.MaxFlows = TalvovioContextDefaultMaxFlows;
      this.TimerResolutionInMsecs = 50;
      this.CreateThread = true;
      this.InterThreadProtocol = "TCP";
    }

    /// <summary>
    /// Lists the members that ToString and ToDictionary expose. CreateThread and
    /// InterThreadProtocol are not listed.
    /// </summary>
    enum PROPERTY
    {
      [ObsoleteAttribute("MaxSessions no longer has any effect on the maximum number of sessions allowed per context.", false)]
      MaxSessions = 0,
      [ObsoleteAttribute("MaxFlows no longer has any effect on the maximum number of flows allowed per context.", false)]
      MaxFlows = 1,
      TimerResolutionInMsecs = 3,
    }

    ///<summary>
    ///Maximum sessions per context
    ///type: Int
    ///Default = 1
    ///</summary>
    [ObsoleteAttribute("MaxSessions no longer has any effect on the maximum number of sessions allowed per context.", false)]
    public int MaxSessions
    {
      get
      {
        return (int)GetPropertyValue(CSDKPROPERTY.CONTEXT_MAX_SESSIONS.ToString());
      }
      set
      {
        this.SetPropertyValue(CSDKPROPERTY.CONTEXT_MAX_SESSIONS.ToString(), value);
      }
    }

    ///<summary>
    ///Maximum Flows per context
    ///type: Int
    ///Default = 100
    ///</summary>
    [ObsoleteAttribute("MaxFlows no longer has any effect on the maximum number of flows allowed per context.", false)]
    public int MaxFlows
    {
      get
      {
        return (int)GetPropertyValue(CSDKPROPERTY.CONTEXT_MAX_FLOWS.ToString());
      }
      set
      {
        this.SetPropertyValue(CSDKPROPERTY.CONTEXT_MAX_FLOWS.ToString(), value);
      }
    }

    internal bool CreateThread
    {
      get
      {
        return (bool)GetPropertyValue(CSDKPROPERTY.CONTEXT_CREATE_THREAD.ToString());
      }
      set
      {
        this.SetPropertyValue(CSDKPROPERTY.CONTEXT_CREATE_THREAD.ToString(), value);
      }
    }
    ///<summary>
    ///Timer resoltion in milliseconds.
    ///type: Int
    ///Default = 50
    ///</summary>
    public int TimerResolutionInMsecs
    {
      get
      {
        return (int)GetPropertyValue(CSDKPROPERTY.CONTEXT_TIME_RES_MS.ToString());
      }
      set
      {
        this.SetPropertyValue(CSDKPROPERTY.CONTEXT_TIME_RES_MS.ToString(), value);
      }
    }

    ///<summary>For internal use only.</summary>
    internal string InterThreadProtocol
    {
      get
      {
        return (string)GetPropertyValue(CSDKPROPERTY.CONTEXT_INTER_THREAD_PROTOCOL.ToString());
      }
      set
      {
        this.SetPropertyValue(CSDKPROPERTY.CONTEXT_INTER_THREAD_PROTOCOL.ToString(), value);
      }
    }

    public override string ToString()
    {
      return Utilities.ToString(this, typeof(PROPERTY));
    }

    /// <summary>
    /// Starts from the constructor defaults and applies entries from the dictionary on top, without
    /// a prefix.
    /// </summary>
    public static ContextProperties FromDictionary(IDictionary<string, string> dictionary)
    {
      var ret = new ContextProperties();
      Utilities.UpdateProperties(dictionary, ret, null);
      return ret;
    }

    public IDictionary<string, string> ToDictionary()
    {
      return Utilities.ToDictionary(typeof(PROPERTY), this, null);
    }

    public static ContextProperties FromDictionaryWithPrefix(IDictionary<string, string> dictionary, string prefix)
    {
      var ret = new ContextProperties();
      // A null prefix falls back to "ContextProperties". Export uses the same fallback, so round
      // trips match.
      Utilities.UpdateProperties(dictionary, ret, prefix == null ? "ContextProperties" : prefix);
      return ret;
    }

    public IDictionary<string, string> ToDictionaryWithPrefix(string prefix)
    {
      return Utilities.ToDictionary(typeof(PROPERTY), this, prefix == null ? "ContextProperties" : prefix);
    }
  }
}

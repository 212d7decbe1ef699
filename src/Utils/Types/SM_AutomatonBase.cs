/*
 * Finite state machine: subclasses register transitions with AddEdge, and CastEvent moves mState
 * along the edge keyed by the current state and the event.
 */
using System.Collections.Generic;

namespace BrireRen.Talvovio.Utils.Types
{
  internal abstract class SM_AutomatonBase<AI> : SM_IEventSink
  {
    protected AI mState;

    private Dictionary<AI, Dictionary<SM_IEvent, AI>> mEdges = new Dictionary<AI, Dictionary<SM_IEvent, AI>>();

    protected void AddEdge(AI sourceState, SM_IEvent triggerEvt, AI targetState)
    {
      Dictionary<SM_IEvent, AI> subedges = null;
      if (this.mEdges.ContainsKey(sourceState))
      {
        subedges = this.mEdges[sourceState];
      }

      if (subedges == null)
      {
        subedges = new Dictionary<SM_IEvent, AI>();
        this.mEdges.Add(sourceState, subedges);
      }

      // Adding the same event twice for one source state throws ArgumentException.
      subedges.Add(triggerEvt, targetState);
    }

    public virtual void CastEvent(SM_IEvent evt)
    {
      // An unregistered state or event throws KeyNotFoundException and leaves mState unchanged.
      this.mState = this.mEdges[this.mState][evt];
    }
  }
}

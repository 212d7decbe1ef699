/*
 * Base for states that keep their automaton and an event sink, both passed through
 * GuardAgainstNullArgument. CastEvent forwards an event to the sink to ask for a transition.
 */
namespace BrireRen.Talvovio.Utils.Types
{
  internal abstract class SM_StateBase<AI>
  {
    protected readonly AI mAutomaton;

    protected readonly SM_IEventSink mEventSink;

    public SM_StateBase(AI automaton, SM_IEventSink eventSink)
    {
      Utilities.GuardAgainstNullArgument(automaton, "automaton");
      Utilities.GuardAgainstNullArgument(eventSink, "eventSink");
      this.mAutomaton = automaton;
      this.mEventSink = eventSink;
    }

    protected void CastEvent(SM_IEvent evt)
    {
      this.mEventSink.CastEvent(evt);
    }
  }
}

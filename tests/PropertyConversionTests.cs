/*
 * Checks that FromDictionary on flow and context properties parses string values into typed
 * properties by property name: integers, booleans, enum names, replay start locations and dates.
 * Names missing from the dictionary keep their defaults, and ToDictionary reports those defaults
 * next to the values that were set. A value that fails to parse is dropped, and the other entries
 * still apply.
 */
using System;
using System.Collections.Generic;
using BrireRen.Talvovio.Messaging;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// FromDictionary turns each string value into the type of the property it names.
    /// </summary>
    public class PropertyConversionTests
    {
        [Fact]
        public void FromDictionaryConvertsValuesToThePropertyTypes()
        {
            FlowProperties props = FlowProperties.FromDictionary(new Dictionary<string, string>
            {
                { "WindowSize", "100" },
                { "BindBlocking", "false" },
                { "AckMode", "clientack" },
                { "ReplayStartLocationEx", "beginning" },
            });

            Assert.Equal(100, props.WindowSize);
            Assert.False(props.BindBlocking);
            Assert.Equal(MessageAckMode.ClientAck, props.AckMode);
            Assert.Same(ReplayStartLocation.Beginning, props.ReplayStartLocationEx);
            // MaxUnackedMessages was not in the dictionary, so it keeps its default of -1.
            Assert.Equal(-1, props.MaxUnackedMessages);

            ContextProperties context = ContextProperties.FromDictionary(new Dictionary<string, string> { { "MaxFlows", "7" } });
            // Only MaxFlows was given, yet ToDictionary also reports the defaults MaxSessions 1
            // and TimerResolutionInMsecs 50.
            Assert.Equal(new Dictionary<string, string> { { "MaxSessions", "1" }, { "MaxFlows", "7" }, { "TimerResolutionInMsecs", "50" } },
                         context.ToDictionary());
        }

        [Fact]
        public void ReplayStartDatesParseWithAndWithoutTheDatePrefix()
        {
            DateTime expected = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);

            // ReplayStartLocationEx takes the date with the DATE: prefix, while
            // ReplayStartLocation accepts the bare timestamp. Both must produce the same UTC
            // instant.
            FlowProperties prefixed = FlowProperties.FromDictionary(new Dictionary<string, string>
            {
                { "ReplayStartLocationEx", "DATE:2021-03-04T05:06:07Z" },
            });
            FlowProperties plain = FlowProperties.FromDictionary(new Dictionary<string, string>
            {
                { "ReplayStartLocation", "2021-03-04T05:06:07Z" },
            });

            Assert.Equal(expected, Assert.IsType<ReplayStartLocationDate>(prefixed.ReplayStartLocationEx).GetDate());
            Assert.Equal(expected, Assert.IsType<ReplayStartLocationDate>(plain.ReplayStartLocation).GetDate());
        }

        [Fact]
        public void AValueThatDoesNotConvertIsSkippedAndTheOthersStillApply()
        {
            FlowProperties props = FlowProperties.FromDictionary(new Dictionary<string, string>
            {
                { "WindowSize", "many" },
                // The DATE: prefix is case-sensitive, so this is parsed whole and fails.
                { "ReplayStartLocationEx", "date:2021-03-04" },
                { "BindRetries", "7" },
            });

            // WindowSize keeps its default of 255 because many does not parse. BindRetries 7 still
            // applies, so one bad entry does not stop the rest.
            Assert.Equal(255, props.WindowSize);
            Assert.Null(props.ReplayStartLocationEx);
            Assert.Equal(7, props.BindRetries);
        }
    }
}

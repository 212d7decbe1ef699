/*
 * Tests the structured data containers, maps and streams, by writing one field of each type and
 * reading it back from a message attachment, a user property map, a standalone container or a
 * container nested in another. Fill and Check use the same names and values. Names lists those
 * names in the order Fill adds them, so key iteration can be compared against it. Further tests
 * cover text payloads being replaced by a container, missing keys, type mismatches, and containers
 * used after Close or after their message is disposed. The error subcodes are taken from the
 * inherited Fails helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrireRen.Talvovio.Messaging;
using BrireRen.Talvovio.Messaging.SDT;
using Xunit;

namespace BrireRen.Talvovio.Tests
{
    /// <summary>
    /// Structured data: maps and streams of every field type, standalone and in messages, nested
    /// and iterated; text payloads; and the errors of their reads.
    /// </summary>
    public class StructuredDataTests : ApiTest
    {
        /// <summary>
        /// Holds the keys in exactly the order Fill adds them. The nesting test appends "inner" and
        /// "list" after them, and the property-map test drops the last one, "null", because it
        /// deletes that field.
        /// </summary>
        private static readonly string[] Names =
        {
            "bool", "uint8", "int8", "uint16", "int16", "uint32", "int32", "int64", "uint64", "char", "float",
            "double", "string", "destination", "bytes", "null"
        };

        /// <summary>
        /// Most values sit near the edge of their type's range, so a narrower encoding would not
        /// survive the round trip. For example, 60000 fits uint16 (max 65535) but not int16, and
        /// 4000000000 fits only unsigned 32 bits. The char and string are non-ASCII to exercise
        /// text encoding.
        /// </summary>
        private static void Fill(IMapContainer map)
        {
            map.AddBool("bool", true);
            map.AddUInt8("uint8", 200);
            map.AddInt8("int8", -100);
            map.AddUInt16("uint16", 60000);
            map.AddInt16("int16", -30000);
            map.AddUInt32("uint32", 4000000000);
            map.AddInt32("int32", -2000000000);
            map.AddInt64("int64", -9000000000000);
            map.AddUInt64("uint64", 9000000000000000000);
            map.AddChar("char", 'é');
            map.AddFloat("float", 1.5f);
            map.AddDouble("double", 2.25);
            map.AddString("string", "grüße");
            map.AddDestination("destination", ContextFactory.Instance.CreateTopic("t/1"));
            map.AddByteArray("bytes", new byte[] { 0, 1, 2 });
            map.AddNull("null");
        }

        /// <summary>
        /// Looks up each field by name, so it does not depend on or move an iteration cursor.
        /// GetNull returns nothing, so that check passes only if the call does not throw.
        /// </summary>
        private static void Check(IMapContainer map)
        {
            Assert.True(map.GetBool("bool"));
            Assert.Equal(200, map.GetUInt8("uint8"));
            Assert.Equal(-100, map.GetInt8("int8"));
            Assert.Equal(60000, map.GetUInt16("uint16"));
            Assert.Equal(-30000, map.GetInt16("int16"));
            Assert.Equal(4000000000, map.GetUInt32("uint32"));
            Assert.Equal(-2000000000, map.GetInt32("int32"));
            Assert.Equal(-9000000000000, map.GetInt64("int64"));
            Assert.Equal(9000000000000000000, map.GetUInt64("uint64"));
            Assert.Equal('é', map.GetChar("char"));
            Assert.Equal(1.5f, map.GetFloat("float"));
            Assert.Equal(2.25, map.GetDouble("double"));
            Assert.Equal("grüße", map.GetString("string"));
            Assert.Equal("t/1", map.GetDestination("destination").Name);
            Assert.Equal(new byte[] { 0, 1, 2 }, map.GetByteArray("bytes"));
            map.GetNull("null");
        }

        /// <summary>
        /// Drains the map from its current cursor, which leaves the cursor at the end. A caller
        /// must Rewind before iterating again.
        /// </summary>
        private static List<string> Keys(IMapContainer map)
        {
            var keys = new List<string>();
            while (map.HasNext())
            {
                keys.Add(map.GetNext().Key);
            }
            return keys;
        }

        [Fact]
        public void MapsOfEveryTypeNestAndIterateInAttachmentAndPropertyMap()
        {
            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                // Creates the map as the message's attachment, so the fields written through body
                // are what GetContainer reads back below.
                IMapContainer body = SDTUtils.CreateMap(msg, 256);
                Fill(body);
                // The nested map and stream are added after the sixteen Fill fields, so they come
                // last when the map is iterated.
                body.CreateMap("inner").AddString("s", "deep");
                IStreamContainer list = body.CreateStream("list");
                list.AddInt32(1);
                // The stream holds an int and then an unnamed map. The reads below expect that
                // exact order and then the end of the stream.
                list.CreateMap().AddBool("b", true);
                // The user property map gets the same sixteen fields, so one Check routine serves
                // both containers.
                Fill(msg.CreateUserPropertyMap());

                // GetContainer returns the general container type; the cast holds because the
                // attachment was created as a map.
                var read = (IMapContainer)SDTUtils.GetContainer(msg);
                Check(read);
                Check(msg.UserPropertyMap);
                Assert.Equal("deep", read.GetMap("inner").GetString("s"));
                IStreamContainer readList = read.GetStream("list");
                Assert.Equal(1, readList.GetInt32());
                Assert.True(readList.GetMap().GetBool("b"));
                Assert.False(readList.HasNext());

                // Iteration yields the names in the order they were added; rewind starts over.
                Assert.Equal(Names.Concat(new[] { "inner", "list" }), Keys(read));
                // Keys left the cursor at the end. Rewind resets it, so GetNext returns the first
                // field added, "bool".
                read.Rewind();
                KeyValuePair<string, ISDTField> first = read.GetNext();
                // The tuple checks key, type tag and value in one assertion. The cast to object
                // makes the expected element type match Value's type.
                Assert.Equal(("bool", SDTFieldType.BOOL, (object)true), (first.Key, first.Value.Type, first.Value.Value));

                // A map set as the property map is copied; deleting a field removes only that one.
                IMapContainer standalone = SDTUtils.CreateMap(256);
                Fill(standalone);
                standalone.DeleteField("null");
                msg.UserPropertyMap = standalone;
                // The standalone map is closed right after the assignment, yet the property map
                // still reads back fifteen keys. So the message keeps its own copy.
                standalone.Close();
                Assert.Equal(Names.Take(Names.Length - 1), Keys(msg.UserPropertyMap));
            }
        }

        [Fact]
        public void StreamsKeepOrderAndAreCopiedIntoMessages()
        {
            // Writes the same values as Fill, in the same order, plus an empty byte array and a
            // nested map. Stream reads are positional, so the reads below must follow this order.
            IStreamContainer stream = SDTUtils.CreateStream(1024);
            stream.AddBool(true);
            stream.AddUInt8(200);
            stream.AddInt8(-100);
            stream.AddUInt16(60000);
            stream.AddInt16(-30000);
            stream.AddUInt32(4000000000);
            stream.AddInt32(-2000000000);
            stream.AddInt64(-9000000000000);
            stream.AddUInt64(9000000000000000000);
            stream.AddChar('é');
            stream.AddFloat(1.5f);
            stream.AddDouble(2.25);
            stream.AddString("grüße");
            stream.AddDestination(ContextFactory.Instance.CreateQueue("q1"));
            stream.AddByteArray(new byte[0]);
            stream.AddNull();
            IMapContainer nested = SDTUtils.CreateMap(256);
            nested.AddInt32("n", 9);
            stream.AddSDTContainer(nested);
            // The nested map is closed after being added, yet the copy still returns n = 9, so the
            // stream holds its own copy.
            nested.Close();

            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                SDTUtils.SetSDTContainer(msg, stream);
                // Closing the source stream before reading shows that SetSDTContainer copied it
                // into the message.
                stream.Close();
                var copy = (IStreamContainer)SDTUtils.GetContainer(msg);
                Assert.True(copy.GetBool());
                Assert.Equal(200, copy.GetUInt8());
                Assert.Equal(-100, copy.GetInt8());
                Assert.Equal(60000, copy.GetUInt16());
                Assert.Equal(-30000, copy.GetInt16());
                Assert.Equal(4000000000, copy.GetUInt32());
                Assert.Equal(-2000000000, copy.GetInt32());
                Assert.Equal(-9000000000000, copy.GetInt64());
                Assert.Equal(9000000000000000000, copy.GetUInt64());
                Assert.Equal('é', copy.GetChar());
                Assert.Equal(1.5f, copy.GetFloat());
                Assert.Equal(2.25, copy.GetDouble());
                Assert.Equal("grüße", copy.GetString());
                Assert.IsAssignableFrom<IQueue>(copy.GetDestination());
                Assert.Empty(copy.GetByteArray());
                copy.GetNull();
                Assert.Equal(9, copy.GetMap().GetInt32("n"));
                Assert.False(copy.HasNext());
                // Past the last field, a typed read throws EndOfStreamException rather than
                // returning a default value.
                Assert.Throws<EndOfStreamException>(() => copy.GetInt32());

                // Rewinding and reading with GetNext reports each field's type tag. The char comes
                // back as WCHAR and the nested map as MAP.
                copy.Rewind();
                var types = new List<SDTFieldType>();
                while (copy.HasNext())
                {
                    types.Add(copy.GetNext().Type);
                }
                Assert.Equal(new[] { SDTFieldType.BOOL, SDTFieldType.UINT8, SDTFieldType.INT8, SDTFieldType.UINT16,
                    SDTFieldType.INT16, SDTFieldType.UINT32, SDTFieldType.INT32, SDTFieldType.INT64, SDTFieldType.UINT64,
                    SDTFieldType.WCHAR, SDTFieldType.FLOAT, SDTFieldType.DOUBLE, SDTFieldType.STRING,
                    SDTFieldType.DESTINATION, SDTFieldType.BYTEARRAY, SDTFieldType.NULL, SDTFieldType.MAP }, types);
            }
        }

        [Fact]
        public void TextPayloadRoundTripsAndIsReplacedByAContainer()
        {
            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                SDTUtils.SetText(msg, "grüße");
                Assert.Equal("grüße", SDTUtils.GetText(msg));
                Assert.Null(SDTUtils.GetContainer(msg));
                // The attachment is exactly the UTF-8 bytes of the text, with nothing added, and
                // GetContainer does not treat it as a container.
                Assert.Equal(Encoding.UTF8.GetBytes("grüße"), msg.BinaryAttachment);

                // Creating a stream in the message replaces the text payload, after which GetText
                // returns null.
                SDTUtils.CreateStream(msg, 16).AddInt32(1);
                Assert.Null(SDTUtils.GetText(msg));
                Assert.IsAssignableFrom<IStreamContainer>(SDTUtils.GetContainer(msg));
            }
        }

        [Fact]
        public void MissingMapFieldIsNotFound()
        {
            IMapContainer map = SDTUtils.CreateMap(256);
            map.AddInt32("present", 1);
            // Both the typed getter and GetField throw FieldNotFoundException for an absent key.
            Assert.Throws<FieldNotFoundException>(() => map.GetInt32("absent"));
            Assert.Throws<FieldNotFoundException>(() => map.GetField("absent"));
            map.Close();
        }

        [Fact]
        public void TypeMismatchFailsAndLeavesTheStreamCursor()
        {
            IMapContainer map = SDTUtils.CreateMap(256);
            map.AddString("s", "x");
            // Reading a string field as int32 reports the InvalidStructuredDataConversion subcode.
            Assert.Equal(SDKErrorSubcode.InvalidStructuredDataConversion, Fails(() => map.GetInt32("s")));
            map.Close();

            IStreamContainer stream = SDTUtils.CreateStream(256);
            stream.AddString("x");
            // The failed GetInt64 does not advance the cursor, so the next read still returns the
            // string "x".
            Assert.Throws<OperationErrorException>(() => stream.GetInt64());
            Assert.Equal("x", stream.GetString());
            stream.Close();
        }

        [Fact]
        public void ClosedOrOrphanedContainerRefusesUse()
        {
            IMapContainer standalone = SDTUtils.CreateMap(256);
            standalone.Close();
            // Once closed, a standalone map refuses both writes and a second Close with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => standalone.AddInt32("a", 1));
            Assert.Throws<InvalidOperationException>(() => standalone.Close());

            // A property map lives as long as its message.
            IMapContainer props;
            using (IMessage msg = ContextFactory.Instance.CreateMessage())
            {
                props = msg.CreateUserPropertyMap();
            }
            // A property map outlived by its message fails with ParamNullReference rather than
            // InvalidOperationException.
            Assert.Equal(SDKErrorSubcode.ParamNullReference, Fails(() => props.AddInt32("a", 1)));
        }
    }
}

/*
 * Deep-copies objects by runtime type, reads and writes properties through reflection, moves UTF-8
 * strings to and from unmanaged memory, converts bytes, and turns native return codes and disposal
 * flags into exceptions. DeepCopy hands off to AdaptiveDeepCopy. That method returns immutable
 * values unchanged, copies arrays element by element, and otherwise asks HasCloneHandler for a
 * CloneIndex entry; the entry's delegate may call DeepCopy or ReflectiveCopy again for nested
 * values. ToDictionary and UpdateProperties form a round trip between a properties object and a
 * string dictionary with optionally prefixed keys. The shared state is the static logger and two
 * static lookup tables that are built once and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using BrireRen.Talvovio.Messaging;
using System.Runtime.InteropServices;
using System.IO;
using BrireRen.Talvovio.Utils.Logger;
using System.Security.Cryptography.X509Certificates;
using static BrireRen.Talvovio.Messaging.SessionProperties;
using BrireRen.Talvovio.Messaging.Native;

namespace BrireRen.Talvovio.Utils.Types
{
    internal class Utilities
    {
        /// <summary>
        /// Used by the reflection helpers below; most guard methods take their own logger argument
        /// instead and skip logging when that argument is null.
        /// </summary>
        private static ISolLogger logger = SolLogManager.GetCurrentClassSolLogger(typeof(Utilities));
        /// <summary>
        /// Integer flags read by the int overload of GuardAgainstAlreadyDisposed, where only
        /// exactly 1 counts as disposed.
        /// </summary>
        public static int TRUE = 0x01;
        public static int FALSE = 0x00;
        #region Data Members

        /// <summary>
        /// Cached Type objects that ConvertPropertyValue compares with Equals to choose a
        /// conversion; AdaptiveDeepCopy uses STRING_TYPE to pass strings through unchanged.
        /// </summary>
        private static Type STRING_TYPE = typeof(string);
        private static Type BOOL_TYPE = typeof(bool);
        private static Type INT_TYPE = typeof(int);
        private static Type REPLAY_START_TYPE = typeof(ReplayStartLocation);
        private static Type IREPLAY_START_TYPE = typeof(IReplayStartLocation);
        #endregion


        /// <summary>
        /// Typed copy function for one registered type; it receives a non-null instance that has
        /// already been cast to T.
        /// </summary>
        private delegate T InstanceCopy<T>(T original);

        /// <summary>
        /// Non-generic base, so that CloneIndex can hold handlers for different T in one dictionary
        /// and AdaptiveDeepCopy can call them with a plain object.
        /// </summary>
        private abstract class InstanceClonerEntry {
            public abstract object CloneInstance(object instance);
        }

        /// <summary>
        /// T must be a reference type so the as cast in CloneInstance can test whether the instance
        /// fits this handler.
        /// </summary>
        private class InstanceClonerEntry<T> : InstanceClonerEntry where T : class {
            private InstanceCopy<T> m_cloner;

            public InstanceClonerEntry(InstanceCopy<T> cloner) {
                InstanceCloner = cloner;
            }

            protected InstanceCopy<T> InstanceCloner {
                get { return m_cloner; }
                set { m_cloner = value; }
            }

            /// <summary>
            /// Returns null for a null instance, the instance itself when no delegate is set, and
            /// null when the instance is not a T. AdaptiveDeepCopy turns any null result into an
            /// ArgumentException, so a delegate must return a non-null copy for every input it
            /// accepts.
            /// </summary>
            public override object CloneInstance(object instance) {
                if (instance == null) {
                    return null;
                }
                if (InstanceCloner == null) {
                    return instance;
                }

                var entity = instance as T;
                if (entity != null)
                    return InstanceCloner(entity);

                return null;
            }

        }


        /// <summary>
        /// Key comparer for CloneIndex: two types are equal when their hash codes match or x
        /// derives from y. A Dictionary compares hash codes before calling Equals, so TryGetValue
        /// effectively matches the exact type. Derived and interface types are resolved by the loop
        /// in HasCloneHandler.
        /// </summary>
        private class TypeComparer : IEqualityComparer<Type> {

            public static readonly TypeComparer Instance = new TypeComparer();

            private TypeComparer() { }

            public bool Equals(Type x, Type y) {
                return x.GetHashCode() == y.GetHashCode() || x.IsSubclassOf(y);
            }

            public int GetHashCode(Type obj) {
                return obj.GetHashCode();
            }
        }
        #region Cloner
        /// <summary>
        /// Maps a type to the handler that deep-copies it. The dictionary and properties handlers
        /// call DeepCopy on each nested value, so every value they contain must itself be copyable,
        /// or the whole copy throws. A new copyable type is supported by adding an entry here; a
        /// derived type reuses an entry for its base type through HasCloneHandler.
        /// </summary>
        private static readonly IDictionary<Type, InstanceClonerEntry> CloneIndex =
            new Dictionary<Type, InstanceClonerEntry>(TypeComparer.Instance) {
                {
                   REPLAY_START_TYPE, new InstanceClonerEntry<ReplayStartLocation>(
                                          delegate (ReplayStartLocation o) { 
                                              // Beginning is returned as the shared
                                              // ReplayStartLocation.Beginning value, not as a new
                                              // object. A date location is rebuilt from its date.
                                              // Any other subclass yields null, which
                                              // AdaptiveDeepCopy reports as a copy failure.
                                              if (o is ReplayStartLocationBeginning) {
                                                  return ReplayStartLocation.Beginning;
                                              }
                                              if (o is ReplayStartLocationDate) {
                                                  return ReplayStartLocation.Date(((ReplayStartLocationDate)o).GetDate());
                                              }
                                              return null;
                                          })
                },
                {
                   typeof(IReplicationGroupMessageId), new InstanceClonerEntry<IReplicationGroupMessageId>(
                                          delegate (IReplicationGroupMessageId o) { 
                                                  // Copies by a round trip through the string form, so
                                                  // the ToString output of the id must be accepted by
                                                  // CreateReplicationGroupMessageId.
                                                  return ContextFactory.Instance.CreateReplicationGroupMessageId(o.ToString());
                                          })
                },
                {
                   typeof(Dictionary<string,object>), new InstanceClonerEntry<Dictionary<string,object>>(
                                          delegate (Dictionary<string,object> o) {
                                              // Keys are strings and are kept as they are; each
                                              // non-null value is deep-copied. Null values stay
                                              // null because AdaptiveDeepCopy cannot take null.
                                              Dictionary<string,object> copy = new Dictionary<string,object>();
                                              foreach (string key in o.Keys )
                                              {
                                                  object val = o[key];
                                                  copy.Add(key,(val==null ? null: DeepCopy<object>(val)));
                                              }
                                              return copy;
                                          })
                },
                {
                   typeof(IDictionary<string,string>), new InstanceClonerEntry<IDictionary<string,string>>(
                                          delegate (IDictionary<string,string> o) {
                                              // Strings are immutable, so copying the entries into
                                              // a new Dictionary is enough. Any runtime type that
                                              // implements IDictionary<string,string>, such as
                                              // Dictionary<string,string>, reaches this entry
                                              // through the assignability loop in HasCloneHandler,
                                              // and the copy is always a plain Dictionary.
                                              return new  Dictionary<string,string>(o);
                                          })
                },
                {
                   typeof(SerializableReferenceDictionary<string,object>), new InstanceClonerEntry<SerializableReferenceDictionary<string,object>>(
                                          delegate (SerializableReferenceDictionary<string,object> props) {
                                              // Same per-value deep copy as the
                                              // Dictionary<string,object> entry, but the result is
                                              // built as a new SerializableReferenceDictionary, so
                                              // the copy keeps that type.
                                              SerializableReferenceDictionary<string,object> ret = new SerializableReferenceDictionary<string,object>();
                                              foreach (KeyValuePair<string,object> prop in props) {
                                                  object val = prop.Value;
                                                  ret.Add(prop.Key,(val==null? null: DeepCopy<object>(val)));
                                              }
                                              return ret;
                                          })
                },
                {
                    typeof(BaseProperties), new InstanceClonerEntry<BaseProperties>(
                                          delegate (BaseProperties props) {
                                              // ReflectiveCopy creates an instance of the runtime
                                              // type of props, so a subclass that reaches this
                                              // entry is copied as that subclass, with every
                                              // non-public instance field deep-copied.
                                              return ReflectiveCopy<BaseProperties>(props);
                                          })
                },

                {
                    typeof(BrowserProperties), new InstanceClonerEntry<BrowserProperties>(
                                          delegate (BrowserProperties props) {
                                              return ReflectiveCopy<BrowserProperties>(props);
                                          })
                },


                {
                    typeof(TopicProperties), new InstanceClonerEntry<TopicProperties>(
                                          delegate (TopicProperties props) {
                                              return ReflectiveCopy<TopicProperties>(props);
                                          })
                },

                {
                    typeof(XpeProperties), new InstanceClonerEntry<XpeProperties>(
                                          delegate (XpeProperties props) {
                                              return ReflectiveCopy<XpeProperties>(props);
                                          })
                },
                {
                    typeof(X509Certificate2), new InstanceClonerEntry<X509Certificate2>(
                                          delegate (X509Certificate2 o) {
                                              // The copy constructor gives a new certificate
                                              // object built from the source certificate.
                                              return new X509Certificate2(o);
                                          })
                },
                {
                    typeof(X509Certificate2Collection), new InstanceClonerEntry<X509Certificate2Collection>(
                                          delegate (X509Certificate2Collection o) {
                                              // AddRange adds the same certificate instances, so
                                              // the collection is new but the certificates in it
                                              // are shared with the source.
                                              X509Certificate2Collection copy = new X509Certificate2Collection();
                                              copy.AddRange(o);
                                              return copy;
                                          })
                },
                {
                    typeof(X509CertificateCollection), new InstanceClonerEntry<X509CertificateCollection>(
                                          delegate (X509CertificateCollection o) {
                                              // The copy is built as an
                                              // X509Certificate2Collection, which is also an
                                              // X509CertificateCollection, and it holds the same
                                              // certificate instances as the source.
                                              X509Certificate2Collection copy = new X509Certificate2Collection();
                                              copy.AddRange(o);
                                              return copy;
                                          })
                }
            };
        #endregion

        #region Testers
        /// <summary>
        /// Custom equality for certificate collections, looked up by ObjectEquals with the exact
        /// runtime type of its first argument. This dictionary uses the default comparer, so unlike
        /// CloneIndex it matches no subclasses.
        /// </summary>
        private static readonly IDictionary<Type, EqualityEntry> TESTER_MAP = new Dictionary<Type, EqualityEntry>() {
                {
                    typeof(X509Certificate2Collection), new EqualityComparer<X509Certificate2Collection>(delegate(X509Certificate2Collection one, X509Certificate2Collection other) {return ComparisonUtils.CertificateCollectionEquals(one, other);})
                },
                {
                    typeof(X509CertificateCollection), new EqualityComparer<X509CertificateCollection>(delegate(X509CertificateCollection one, X509CertificateCollection other) {return ComparisonUtils.CertificateCollectionEquals(one, other);})
                }
            };

        #endregion

        /// <summary>
        /// Looks up the static type T rather than the runtime type of an instance.
        /// </summary>
        private static InstanceClonerEntry HasCloneHandler<T>() {
            return HasCloneHandler(typeof(T));
        }

        /// <summary>
        /// Returns the handler for key, or null. An exact key wins; otherwise the first key in
        /// enumeration order that is assignable from key is used, so a type that matches several
        /// keys depends on that order. Example: a Dictionary&lt;string,string&gt; has no key of its
        /// own and is matched by the IDictionary&lt;string,string&gt; entry.
        /// </summary>
        private static InstanceClonerEntry HasCloneHandler(Type key) {
            InstanceClonerEntry result;
            if (CloneIndex.TryGetValue(key, out result))
                return result;
            foreach (var pair in CloneIndex) {
                if (pair.Key.IsAssignableFrom(key))
                    return pair.Value;
            }
            return null;
        }

        #region CreateEnum
        /// <summary>
        /// Convert from integer to Enum
        /// </summary>
        internal static D ToEnum<D>(int source) {
            // Enum.ToObject does not check the value, so an int with no named member still becomes
            // a D value.
            return (D)Enum.ToObject(typeof(D), source);
        }

        /// <summary>
        /// Convert from string to enum
        /// </summary>
        internal static D ToEnum<D>(string source) {
            // Only numeric text is accepted, because the string is parsed as an int and never as a
            // member name: "3" works, while a member name makes Convert.ToInt32 throw. A parse
            // failure and an undefined number are both logged and give default(D). A null string
            // converts to 0.
            try {
                D target = ToEnum<D>(Convert.ToInt32(source));
                if (!Enum.IsDefined(typeof(D), target)) {
                    logger.Error(String.Format("Enum {0} is not defined within {1}", target, typeof(D)));
                    return default(D);
                }
                return target;
            } catch (Exception e) {
                logger.Error("Failed In ToEnum, root cause " + e.Message);
                return default(D);
            }
        }
        #endregion


        #region DeepClone and ShallowClone
        /// <summary>
        /// Clone the source object 
        /// </summary>
        /// <param name="source"> the object to be cloned.</param>
        /// <typeparam name="T"> the type of the object that is to be cloned.</typeparam>
        /// <returns> T the cloned object.</returns>
        internal static T DeepCopy<T>(T source) {
            // Callers must pass a non-null source, since AdaptiveDeepCopy starts with GetType();
            // the helpers in this class check values for null before they call it.
            return AdaptiveDeepCopy(source);
        }

        private static T AdaptiveDeepCopy<T>(T source) {
            // Dispatch is on the runtime type, not on T, so DeepCopy<object> still finds the right
            // handler for a boxed or upcast value.
            Type sourceType = source.GetType();

            //  Primitives, Enums and Strings do not need cloning
            // as they are immutable
            if (sourceType.IsPrimitive || sourceType.IsPointer)
                return source;

            if (sourceType.Equals(STRING_TYPE))
                return source;

            if (sourceType.IsEnum)
                return source;

            if (sourceType.Equals(typeof(object))) {
                // since there is not much to deep copy from an object type
                // we will just return a new Object.
                return (T)new object();
            }

            // A new array of the same runtime type and length is created, and each non-null element
            // goes through the same copy rules. This means element types must themselves be
            // copyable. A null element stays null.
            if (sourceType.IsArray) {
                int size = ((Array)((object)source)).Length;
                // Activator, given the array type and one length argument, builds an array of the
                // same type and length; for example, a string[3] source gives a new string[3].
                Array copy = (Array)Activator.CreateInstance(sourceType, new object[] { size });
                for (int i = 0; i < size; ++i) {
                    object element = ((Array)(object)source).GetValue(i);
                    // we will validated we can clone the type in the Adaptive Deep Copy method
                    copy.SetValue(element == null ? null : AdaptiveDeepCopy<object>(element), i);
                }
                return (T)(object)copy;
            }

            //check the type is a subclass of an index type
            if (HasCloneHandler(sourceType) == null) {
                // ICloneable is used only for types with no handler, so a registered handler
                // always takes precedence. Whether Clone copies deeply or shallowly depends on the
                // type.
                ICloneable cloneableObject = source as ICloneable;
                if (cloneableObject != null) {
                    return (T)cloneableObject.Clone();
                }
            }
            // Value types that are neither primitive nor enum, such as DateTime or decimal, have
            // no entry and do not implement ICloneable, so they reach the throw below unless an
            // entry is added for them.
            var f = HasCloneHandler(sourceType);
            if (f == null) {
                throw new ArgumentException(
                    string.Format("Type {0} of object {1} is not part of CloneIndex for adaptive copy", sourceType?.Name, source));
            }
            // A handler that returns null, for example the ReplayStartLocation entry given an
            // unknown subclass, is reported as a copy failure instead of passing null back to the
            // caller.
            var clone = f.CloneInstance(source);
            if (clone == null) {
                throw new ArgumentException(
                    string.Format("Failed to Copy object {0} with Type {1}", source, sourceType?.Name));
            } else
                return (T)clone;
        }

        /// <summary>
        /// Copies each public property that has both a public getter and a public setter into a new
        /// instance of the runtime type, which needs a public parameterless constructor. The values
        /// are shared, not copied, so reference-type properties point to the same objects.
        /// </summary>
        internal static T ShallowCopy<T>(T source) {
            T target = (T)Activator.CreateInstance(source.GetType());
            foreach (PropertyInfo info in source.GetType().GetProperties()) {
                {
                    MethodInfo getMethod = info.GetGetMethod();
                    MethodInfo setMethod = info.GetSetMethod();
                    if (getMethod != null && setMethod != null) {
                        setMethod.Invoke(target, new Object[] { getMethod.Invoke(source, null) });
                    }
                }
            }
            return target;
        }

        //  Returns all base (non interface) fields starting from type to (excluding) System.Object.
        // note: time consuming
        // Usage of this should be limited only when there is no
        // other way to clone an object
        private static IList<FieldInfo> GetTypeFields(Type sourceType, BindingFlags bindFlags = BindingFlags.NonPublic | BindingFlags.Instance) {
            // Walks from sourceType up the BaseType chain, stops before System.Object, and
            // collects the fields each level reports. Returns null when sourceType is object
            // itself, since the loop never runs; otherwise it returns a list, which may be empty.
            // With the default flags, public fields are not included.
            List<FieldInfo> fields = null;
            var endType = typeof(object);
            var type = sourceType;
            while (type != endType) {
                var typeFields = type.GetFields(bindFlags);
                if (typeFields != null) {
                    fields = fields == null ? new List<FieldInfo>() : fields;
                    fields.AddRange(typeFields);
                }

                type = type.BaseType;
            }

            return fields;
        }

        /// <summary>
        /// Creates a new instance of the runtime type through its public parameterless constructor,
        /// then sets each non-public instance field to a deep copy of the source value. Property
        /// setters are not called. If a field's value is of a type with no CloneIndex entry and no
        /// ICloneable that is not immutable, every copy of that class throws.
        /// </summary>
        private static T ReflectiveCopy<T>(T source) {
            T target = (T)Activator.CreateInstance(source.GetType());
            IList<FieldInfo> fields = GetTypeFields(source.GetType());
            if (fields != null) {
                foreach (var fieldInfo in fields) {
                    object sourceValue = fieldInfo.GetValue(source);
                    fieldInfo.SetValue(target, (sourceValue == null ? null : Utilities.DeepCopy<object>(sourceValue)));
                }
            }
            return target;
        }


        #endregion

        #region FourByteConversions

        /// <summary>
        /// Reads four bytes at offset as a big-endian unsigned 32-bit value. The result is a long,
        /// so values above Int32.MaxValue stay positive. Example: bytes 01 02 03 04 give 0x01020304
        /// = 16909060, and FF FF FF FF give 4294967295. The check requires offset + 4 &lt;=
        /// value.Length.
        /// </summary>
        internal static long FourByteToUInt(byte[] value, int offset) {
            if (offset + 4 > value.Length)
                throw new System.ArgumentOutOfRangeException("array overflow");

            uint byte1 = 0;
            uint byte2 = 0;
            uint byte3 = 0;

            int byte0 = 0x000000FF & value[offset];
            byte1 = 0x000000FF & ((uint)value[offset + 1]);
            byte2 = 0x000000FF & ((uint)value[offset + 2]);
            byte3 = 0x000000FF & ((uint)value[offset + 3]);
            return (long)byte0 << 24 | ((long)byte1) << 16 | ((long)byte2) << 8 | byte3;
        }

        #endregion


        #region String Handling UTF8

        /// <summary>
        /// Encodes str as UTF-8 into memory from AllocHGlobal, followed by one zero byte. The
        /// caller owns the block and must free it with Marshal.FreeHGlobal. encodedLength counts
        /// only the encoded bytes: "é" gives 2 and a 3-byte block. A null str gives IntPtr.Zero and
        /// length 0, while an empty string still allocates one byte.
        /// </summary>
        internal static IntPtr StringToHGlobalUTF8(string str, out int encodedLength) {
            IntPtr pString = IntPtr.Zero;
            encodedLength = 0;
            if (str != null) {
                byte[] encoded = Encoding.UTF8.GetBytes(str);
                encodedLength = encoded.Length;
                //  allocate space for null terminator so the marshaller can use this string
                pString = Marshal.AllocHGlobal(encodedLength + 1);
                Marshal.Copy(encoded, 0, pString, encodedLength);
                Marshal.WriteByte(pString, encodedLength, 0x00);  // put in the null terminator
                return pString;
            }
            return pString;
        }

        /// <summary>
        /// Same as the overload above but without reporting the length; the same ownership and null
        /// rules apply.
        /// </summary>
        internal static IntPtr StringToHGlobalUTF8(string str) {
            IntPtr pString = IntPtr.Zero;
            if (str != null) {
                byte[] encoded = Encoding.UTF8.GetBytes(str);
                int encodedLength = encoded.Length;
                //  allocate space for null terminator so the marshaller can use this string
                pString = Marshal.AllocHGlobal(encodedLength + 1);
                Marshal.Copy(encoded, 0, pString, encodedLength);
                Marshal.WriteByte(pString, encodedLength, 0x00);  // put in the null terminator
                return pString;
            }
            return pString;
        }

        /// <summary>
        /// Measures a zero-terminated UTF-8 string by scanning for the first zero byte, then
        /// decodes that many bytes. UTF-8 never uses a zero byte inside a multi-byte character, so
        /// the scan stops only at the terminator. The buffer must be zero-terminated.
        /// </summary>
        internal static string PtrToStringUTF8(IntPtr stringPtr) {
            if (stringPtr == IntPtr.Zero)
                return null;
            int len = 0;
            while (Marshal.ReadByte(stringPtr, len) > 0)
                len++;
            return PtrToStringUTF8(stringPtr, len);
        }


        /// <summary>
        /// Get an UTF-8 String from an unmanged buffer.
        /// </summary>
        /// <param name="stringPtr">pointer to the beginning of the buffer</param>
        /// <param name="lengthWithoutNullTerminator">number of bytes in the buffer excluding the null terminator</param>
        /// <returns>the UTF-8 string</returns>
        internal static String PtrToStringUTF8(IntPtr stringPtr, int lengthWithoutNullTerminator) {
            // IntPtr.Zero gives null, and a length of 0 gives an empty string. The bytes are
            // copied into a managed array before decoding, so the unmanaged buffer can be freed
            // afterwards.
            if (stringPtr == IntPtr.Zero) {
                return null;
            }
            byte[] buffer = new byte[lengthWithoutNullTerminator];
            Marshal.Copy(stringPtr, buffer, 0, lengthWithoutNullTerminator);
            return Encoding.UTF8.GetString(buffer);
        }


        #endregion

        #region Property Conversions

        /// <summary>
        /// Turns a configuration string into a value of paramType. The checks run in this order:
        /// string, int, bool, any enum, ReplayStartLocation, IReplayStartLocation; any other type
        /// throws ArgumentOutOfRangeException. A null value returns null before the type is
        /// examined, so an unsupported type with a null value does not throw.
        /// </summary>
        public static Object ConvertPropertyValue(string value, Type paramType) {
            if (paramType == null) {
                throw new ArgumentNullException("paramType");
            }
            if (value == null) return null;
            if (paramType.Equals(STRING_TYPE)) {
                return value;
            } else if (paramType.Equals(INT_TYPE)) {
                // Convert.ToInt32 throws FormatException or OverflowException for bad text, and
                // the exception reaches the caller.
                return Convert.ToInt32(value);
            } else if (paramType.Equals(BOOL_TYPE)) {
                // Accepts only "True" or "False" in any letter case, with surrounding whitespace
                // allowed; "1" throws FormatException.
                return Convert.ToBoolean(value);
            } else if (paramType.IsEnum) {
                // Parsing ignores case and also accepts a number or a comma-separated list of
                // names.
                return Enum.Parse(paramType, value, true);
            } else if (paramType.Equals(REPLAY_START_TYPE)) {
                // "BEGINNING" matches in any case. Any other text is parsed as a date after a
                // leading "DATE:" (five characters, case-sensitive) is removed, so the prefixed
                // and the bare date give the same location. DateTime.Parse uses the current
                // culture and throws on text it cannot read.
                if (String.Compare(value, "BEGINNING", true) == 0) {
                    return ReplayStartLocation.Beginning;
                } else {
                    if (value.IndexOf("DATE:") == 0) { // Strip off DATE: prefix
                        return new ReplayStartLocationDate(DateTime.Parse(value.Substring(5)));
                    } else {
                        return new ReplayStartLocationDate(DateTime.Parse(value));
                    }
                }
            } else if (paramType.Equals(IREPLAY_START_TYPE)) {
                // For the interface type, a value starting with "rmid1:" (case-sensitive) is
                // passed whole to CreateReplicationGroupMessageId; the BEGINNING and date rules
                // are the same as in the class case above.
                if (String.Compare(value, "BEGINNING", true) == 0) {
                    return ReplayStartLocation.Beginning;
                } else if (value.IndexOf("rmid1:") == 0) {
                    return ContextFactory.Instance.CreateReplicationGroupMessageId(value);
                } else {
                    if (value.IndexOf("DATE:") == 0) { // Strip off DATE: prefix
                        return new ReplayStartLocationDate(DateTime.Parse(value.Substring(5)));
                    } else {
                        return new ReplayStartLocationDate(DateTime.Parse(value));
                    }
                }
            } else {
                throw new ArgumentOutOfRangeException("Converting to " + paramType.ToString(), " is not supported");
            }
        }
        #endregion

        #region Sbyte/byte conversion
        /// <summary>
        /// Buffer.BlockCopy copies the raw bits, so 0xFF becomes -1 and 0x80 becomes -128, and
        /// ToBytes reverses this exactly. A null array gives null.
        /// </summary>
        internal static sbyte[] ToSbytes(byte[] input) {
            sbyte[] output = null;

            if (input != null) {
                output = new sbyte[input.Length];
                Buffer.BlockCopy(input, 0, output, 0, input.Length);
            }

            return output;
        }


        internal static byte[] ToBytes(sbyte[] input) {
            byte[] output = null;

            if (input != null) {
                output = new byte[input.Length];
                Buffer.BlockCopy(input, 0, output, 0, input.Length);
            }

            return output;
        }
        #endregion


        /// <summary>
        /// Wraps a caller's StringBuilder so that appending null writes the text "null". The
        /// builder is shared, so changes made directly on it, as in ToString below, are seen
        /// through this wrapper.
        /// </summary>
        internal class SafeStringBuilder {
            private StringBuilder sb;
            internal SafeStringBuilder(StringBuilder _sb) {
                if (_sb == null) {
                    throw new ArgumentNullException("sb");
                }
                sb = _sb;
            }
            internal SafeStringBuilder Append(object o) {
                if (o != null) {
                    sb.Append(o.ToString());
                } else {
                    sb.Append("null");
                }
                return this;
            }
            public override string ToString() {
                return sb.ToString();
            }
        }

        /// <summary>
        /// When the segment covers the whole array, that array itself is returned, not a copy, so
        /// writing to the result changes the segment's data. Otherwise exactly Count bytes from
        /// Offset are copied; for example, offset 2 and count 3 of a 10-byte array give a new
        /// 3-byte array.
        /// </summary>
        internal static byte[] UnwrapSegmentFast(ArraySegment<Byte> seg) {
            // copy on demand
            if (seg.Offset == 0 && seg.Count == seg.Array.Length) {
                return seg.Array;
            } else {
                byte[] _copy = new byte[seg.Count];
                Array.Copy(seg.Array, seg.Offset, _copy, 0, seg.Count);
                return _copy;
            }
        }

        /// <summary>
        /// Throws OperationErrorException only for FAIL or NOT_READY; every other return code
        /// passes. The warning is logged only when a logger is given and warn logging is on.
        /// </summary>
        internal static void GuardAgainstFailOrNotReady(ReturnCode returnCode, string message, bool includeSdkError, ISolLogger logger) {
            if (returnCode == ReturnCode.TALVOVIO_FAIL || returnCode == ReturnCode.TALVOVIO_NOT_READY) {
                if ((logger != null) && (logger.IsWarnEnabled)) {
                    logger.Warn(message + " ReturnCode is: " + returnCode.ToString());
                }
                throw new OperationErrorException(returnCode, message, null, includeSdkError);
            }
        }

        /// <summary>
        /// Stricter than GuardAgainstFail: any code other than OK throws.
        /// </summary>
        internal static void GuardAgainstNotOk(ReturnCode returnCode, string message, bool includeSdkError = true, ISolLogger logger = null) {

            if (returnCode != ReturnCode.TALVOVIO_OK) {
                if ((logger != null) && (logger.IsWarnEnabled)) {
                    logger.Warn(message + " ReturnCode is: " + returnCode.ToString());
                }
                throw new OperationErrorException(returnCode, message, null, includeSdkError);
            }
        }
        /// <summary>
        /// Only FAIL throws; any other non-OK code passes through to the caller.
        /// </summary>
        internal static void GuardAgainstFail(ReturnCode returnCode, string message, bool includeSdkError = true, ISolLogger logger = null) {
            if (returnCode == ReturnCode.TALVOVIO_FAIL) {
                if ((logger != null) && (logger.IsWarnEnabled)) {
                    logger.Warn(message + " ReturnCode is: " + returnCode.ToString());
                }
                throw new OperationErrorException(returnCode, message, null, includeSdkError);
            }
        }

        /// <summary>
        /// Turns the native NOT_FOUND code into a FieldNotFoundException that carries the field
        /// name; any other code is ignored.
        /// </summary>
        internal static void GuardAgainstFieldNotFound(ReturnCode rc, string fieldName, string message, ISolLogger logger = null) {
            if (rc == ReturnCode.TALVOVIO_NOT_FOUND) {
                if ((logger != null) && (logger.IsWarnEnabled)) {
                    logger.Warn(fieldName + " " + message);
                }
                throw new FieldNotFoundException(fieldName, message);
            }
        }

        internal static void GuardAgainstEndOfStream(ReturnCode rc, string message, ISolLogger logger) {
            if (rc == ReturnCode.TALVOVIO_EOS) {
                // The message is appended with no separator: " in reader" gives "Reached end of
                // stream in reader". A null message adds nothing.
                String msg = "Reached end of stream" + ((message == null) ? "" : message);
                if ((logger != null) && (logger.IsWarnEnabled)) {
                    logger.Warn(msg);
                }
                throw new EndOfStreamException(msg);
            }
        }

        /// <summary>
        /// Of the three disposal overloads, only this one logs before throwing.
        /// </summary>
        internal static void GuardAgainstAlreadyDisposed(bool disposed, string operation, ISolLogger logger) {
            if (disposed) {
                String message = String.Format("Cannot invoke method {0} on a disposed object", operation);
                if ((logger != null) && (logger.IsWarnEnabled)) {
                    logger.Warn(message);
                }
                throw new ObjectDisposedException(message);
            }
        }

        internal static void GuardAgainstAlreadyDisposed(bool disposed, string msg) {
            if (disposed) {
                throw new ObjectDisposedException(msg);
            }
        }

        /// <summary>
        /// Only the value TRUE (1) counts as disposed, so any other number passes, not just FALSE
        /// (0).
        /// </summary>
        internal static void GuardAgainstAlreadyDisposed(int disposed, string msg) {
            if (disposed == Utilities.TRUE) {
                throw new ObjectDisposedException(msg);
            }
        }

        internal static void GuardAgainstNullArgument(object argument, string argumentName) {
            if (argument == null) {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Accepts 0 through 4294967295 inclusive; for example, -1 and 4294967296 throw.
        /// </summary>
        internal static void CheckUInt32Range(long number) {
            if (number <0 || number > UInt32.MaxValue) {
                throw new ArgumentOutOfRangeException(number.ToString() + " is not within [" + UInt32.MinValue + " , " + UInt32.MaxValue.ToString() + "]");
            }
        }
        #region Properties
        /// <summary>
        /// Both bounds are inclusive: with min 1 and max 10, both 1 and 10 pass and 11 throws. If
        /// min is greater than max, every value throws.
        /// </summary>
        internal static void CheckIntWithinRangeInclusive(int value, int min, int max, string property) {
            if ((value > max) || (value < min)) {
                throw new ArgumentOutOfRangeException(String.Format("{0} is not within [{1}..{2}]",
                    property, min, max));
            }
        }

        internal static string[] GetNames(Type enumType) {
            return Enum.GetNames(enumType);
        }

        /// <summary>
        /// Uses each member name of enumType as a property name. Names with no public property, an
        /// ambiguous match, or no public getter and setter are skipped, and a getter that throws is
        /// logged and skipped, so a single property never fails the whole call. Keys are
        /// "prefix.Name" when a prefix is given, which is the form UpdateProperties reads back;
        /// values are ToString() results, or null.
        /// </summary>
        internal static IDictionary<string, string> ToDictionary(Type enumType, Object propertiesInstance, string prefix) {
            String[] names = GetNames(enumType);
            IDictionary<string, string> result = new Dictionary<string, string>();
            Type propertiesType = propertiesInstance.GetType();
            foreach (String name in names) {
                PropertyInfo propertyInfo = null;
                try {
                    propertyInfo = GetPropertyInfo(name, propertiesType);
                } catch (Exception) {
                    if (logger.IsWarnEnabled) {
                        logger.Warn(String.Format("Ignoring property {0} in {1}, couldn't find PropertyInfo",
                            name, propertiesType.ToString()));
                    }
                    continue;
                }
                // Type.GetProperty returns null when no property has the name, so this case is
                // skipped without the warning above.
                if (propertyInfo == null) {
                    continue;
                }
                try {
                    MethodInfo setMethod = propertyInfo.GetSetMethod();
                    MethodInfo getMethod = propertyInfo.GetGetMethod();

                    if ((setMethod != null) &&
                        (getMethod != null)) {
                        String key = name;
                        if (prefix != null) {
                            key = String.Format("{0}.{1}", prefix, name);
                        }
                        bool isObsolete = false;
                        // isObsolete is not used here; obsolete properties are exported like any
                        // other.
                        Object value = GetProperty(name, propertiesInstance, propertiesType, out isObsolete);
                        result.Add(key, (value == null ? null : value.ToString()));
                    }
                } catch (Exception e) {
                    if (logger.IsWarnEnabled) {
                        logger.WarnException(String.Format("ToDictionary: failed to get property {0}, exception {1}. Ignoring it",
                            name, e.Message), e);
                    }
                    continue;
                }
            }
            return result;
        }


        /// <summary>
        /// Converts each string value with ConvertPropertyValue and sets it on the matching public
        /// property of destination. Null arguments are logged and the method returns. Each
        /// per-entry problem (unknown or ambiguous name, missing accessor, conversion or setter
        /// failure) is logged, and that entry is skipped.
        /// </summary>
        internal static void UpdateProperties(IDictionary<string, string> srcDictionary, Object destination, string prefix) {
            if (srcDictionary == null) {
                if (logger.IsErrorEnabled) {
                    logger.Error("srcDictionary cannot be null");
                }
                return;
            }
            if (destination == null) {
                if (logger.IsErrorEnabled) {
                    logger.Error("destination cannot be null");
                }
                return;
            }
            Type destType = destination.GetType();
            foreach (KeyValuePair<string, string> propertyItem in srcDictionary) {

                if (propertyItem.Key == null) {
                    if (logger.IsWarnEnabled) {
                        logger.Warn("Ignoring null property");
                    }
                    continue;
                }
                PropertyInfo destProperty = null;
                try {
                    if (prefix == null) {
                        destProperty = destType.GetProperty(propertyItem.Key);
                    }
                    else  {
                        // With a prefix, only the text after the first '.' is used as the property
                        // name, and the prefix text itself is not compared. For example, "p.Name"
                        // looks up Name, while a key with no '.' finds no property and is skipped.
                        int idx = propertyItem.Key.IndexOf('.');
                        if (idx != -1) { 
                            destProperty = destType.GetProperty(propertyItem.Key.Substring(idx +1)); 
                        }
                    }
                } catch (AmbiguousMatchException e) {
                    if (logger.IsWarnEnabled) {
                        logger.Warn("Ignoring property " + propertyItem.Key + " reason: " + e.Message);
                    }
                }

                if (destProperty == null) {
                    if (logger.IsWarnEnabled) {
                        logger.Warn("Ignoring property: " + propertyItem.Key + " . Does not exist in " + destType.ToString());
                    }
                    continue;
                }
                try {

                    Type destPropertyType = destProperty.PropertyType;

                    // Special case for enumerated types
                    if (propertyItem.Key == "GdReconnectFailAction") {
                        destPropertyType = typeof(GuaranteedDeliveryReconnectFailAction);
                    }

                    object value = ConvertPropertyValue(propertyItem.Value, destPropertyType);
                    MethodInfo destSetter = destProperty.GetSetMethod();
                    MethodInfo destGetter = destProperty.GetGetMethod();

                    // A property without a public getter is not set even if it has a setter, which
                    // matches the getter-and-setter rule in ToDictionary.
                    if ((destSetter != null) && (destGetter != null)) {
                        destSetter.Invoke(destination, new Object[] { value });
                    } else {
                        if (logger.IsWarnEnabled) {
                            logger.Warn("Property " + propertyItem.Key +
                                        " does not have a getter and a setter, ignoring it ...");
                        }
                    }
                } catch (Exception e) {
                    if (logger.IsWarnEnabled) {
                        logger.WarnException("Ignoring setting property " + propertyItem.Key +
                                    " to value " + propertyItem.Value, e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the property does not exist. An ambiguous name, or any other failure
        /// of GetProperty, is logged and rethrown as ArgumentOutOfRangeException with the original
        /// as the inner exception.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(string propertyName, Type entityType) {
            if (propertyName == null) {
                throw new ArgumentNullException("propertyName");
            }
            if (entityType == null) {
                throw new ArgumentNullException("entityType");
            }
            try {
                return entityType.GetProperty(propertyName);
            } catch (AmbiguousMatchException e) {
                String errMsg = string.Format("Property {0} is ambiguous in {1}, reason {2}", propertyName, entityType.ToString(), e.Message);
                if (logger.IsWarnEnabled) {
                    logger.Warn(errMsg);
                }
                throw new ArgumentOutOfRangeException(errMsg, e);
            } catch (Exception e) {
                String errMsg = String.Format("Property {0} does not exist in {1}", propertyName, entityType.ToString());
                if (logger.IsWarnEnabled) {
                    logger.Warn(errMsg);
                }
                throw new ArgumentOutOfRangeException(errMsg, e);
            }
        }

        /// <summary>
        /// Looks the property up on the runtime type of entity.
        /// </summary>
        internal static Object GetProperty(string propertyName, Object entity, out bool isObsolete) {
            return GetProperty(propertyName, entity, null, out isObsolete);
        }

        /// <summary>
        /// Checks the property's custom attributes for ObsoleteAttribute; ToString marks such
        /// properties with "(Obsolete)".
        /// </summary>
        internal static bool IsObsolete(PropertyInfo propertyInfo) {
            foreach (Attribute attribute in Attribute.GetCustomAttributes(propertyInfo))  {
                if (attribute.GetType() == typeof(ObsoleteAttribute)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Looks propertyName up on entityType, or on the runtime type of entity when entityType is
        /// null, and invokes its getter. A missing property or getter throws ArgumentException.
        /// That exception, and any failure inside the getter, is wrapped in a new ArgumentException
        /// by the last catch, while ArgumentOutOfRangeException from GetPropertyInfo passes through
        /// unchanged.
        /// </summary>
        internal static Object GetProperty(string propertyName, Object entity, Type entityType, out bool isObsolete) {
            if (propertyName == null) {
                throw new ArgumentNullException("propertyName");
            }
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }
            Type propertiesType = null;
            if (entityType == null) {
                propertiesType = entity.GetType();
            } else {
                propertiesType = entityType;
            }
            try {
                PropertyInfo propertyInfo = GetPropertyInfo(propertyName, propertiesType);
                MethodInfo getMethod = propertyInfo?.GetMethod;
                if (getMethod == null) {
                    if (logger.IsErrorEnabled) {
                        logger.Error(string.Format("{0} does not exist or cannot be accessed", propertyName));
                    }
                    throw new ArgumentException(string.Format("{0} does not exist or cannot be accessed for entity", propertyName), "propertyName");
                }
                isObsolete = IsObsolete(propertyInfo);
                // Only a protected internal getter is refused, with an error log and a null
                // result; public, private and internal getters are invoked.
                if (!getMethod.IsFamilyOrAssembly) {
                    // finally invoke
                    return getMethod.Invoke(entity, null);

                } else {
                    if (logger.IsErrorEnabled) {
                        logger.Error(string.Format("{0} is internal or assembly, we should not see that ", propertyName));
                    }

                    return null;
                }
            } catch (ArgumentOutOfRangeException) {
                throw;
            } catch (Exception e) {
                throw new ArgumentException(string.Format("Failed to get property {0} on entity type {1}", propertyName, propertiesType.ToString()), e);
            }
        }

        /// <summary>
        /// Produces text such as "T =[ [A: 1 , B: null ] [ c1: x , c2: y ] ]": one entry per member
        /// name of propertiesEnumType, each prefixed with "(Obsolete)" when marked so. For
        /// BaseProperties a second bracket holds the custom properties. A property that fails to
        /// read is logged and left out.
        /// </summary>
        internal static String ToString(Object entity, Type propertiesEnumType) {
            StringBuilder sbFull = new StringBuilder();
            SafeStringBuilder sb = new SafeStringBuilder(sbFull);
            Type entityType = entity.GetType();
            string[] propertyNames = GetNames(propertiesEnumType);

            sb.Append(String.Format("{0} =[ [", entityType.ToString()));
            int count = 0;
            int max = propertyNames.Length;
            foreach (string propertyName in propertyNames) {
                try {
                    count = count + 1;
                    bool isObsolete = false;
                    Object value = GetProperty(propertyName, entity, out isObsolete);
                    if(isObsolete) {
                        sb.Append("(Obsolete)"); }
                    sb.Append(String.Format("{0}: {1}", propertyName, value == null ? "null" : value.ToString()));
                    // No separator is written after the last name of the enum.
                    if (count != max) { sb.Append(" , "); };
                } catch (Exception e) {
                    if (logger.IsWarnEnabled) {
                        logger.Warn("In ToString() failed to get property " + propertyName +
                                " with exception: " + e?.ToString());
                    }
                }
            }
            sb.Append(" ]");
            // base properties have a special ToString
            if (entity is BaseProperties) {
                // look for custom properties
                BaseProperties bp = (BaseProperties)entity;
                sb.Append(" [ ");
                foreach (string name in bp.GetPropertyNames()) {
                    // Custom properties are stored under names starting with "__C__", and the
                    // prefix is removed for display, so "__C__color" prints as "color".
                    if (name.StartsWith("__C__")) {
                        Object value = bp.GetPropertyValue(name);
                        sb.Append(String.Format("{0}: {1}", name.Substring("__C__".Length)
                         , value == null ? "null" : value.ToString()));
                        sb.Append(" , ");
                    }
                }
                // Shortens the shared builder by three characters, which removes the " , " after
                // the final custom property. With no custom properties, the three characters
                // removed are the " [ " itself.
                sbFull.Length = sbFull.Length - 3;
                sb.Append(" ]");
            }

            sb.Append(" ]");
            return sb.ToString();
        }
        #endregion Properties

        /// <summary>
        /// Checks if objects are equal.
        /// </summary>
        /// <param name="one">one side of the comparison.</param>
        /// <param name="other">other side of the comparison.</param>
        /// <returns>true if matched, false otherwise.</returns>
        internal static Boolean ObjectEquals(Object one, Object other) {
            // Two nulls are equal, and a null against a non-null is not. Otherwise a TESTER_MAP
            // entry for the exact runtime type of one decides, and any other type falls back to
            // one.Equals(other).
            if (one == null && other == null) {
                return true;
            }
            if (one != null && other != null) {
                EqualityEntry result;
                if (TESTER_MAP.TryGetValue(one.GetType(), out result))
                    return result.InstanceEquals(one, other);
                return one.Equals(other);
            }
            return false;
        }
        /// <summary>
        /// These three overloads only log and never throw, and they require a non-null logger,
        /// unlike the guards above. This one warns when opaque is already IntPtr.Zero; p is the
        /// name shown in the message.
        /// </summary>
        internal static void GuardAgainstInconsistentState(ISolLogger logger, IntPtr opaque, string p) {
            if((opaque == IntPtr.Zero) && logger.IsWarnEnabled) {
                logger.Warn(string.Format(">>>>>>> In {0}.Dispose() opaque reference is IntPtr.Zero but disposed state is FALSE", p));
            }
        }

        /// <summary>
        /// Warns when freeing unmanaged resources returned anything other than OK.
        /// </summary>
        internal static void GuardAgainstInconsistentState(ISolLogger logger, ReturnCode rc, string p) {
            if ((rc != ReturnCode.TALVOVIO_OK) && logger.IsWarnEnabled) {
                logger.Warn (string.Format (">>>>>>> In {0}.Dispose() Freeing unmanaged resources returned {1}", p, rc.ToString())); }
        }

        /// <summary>
        /// FAIL with a non-zero handle is logged at info level as an already-freed handle, and OK
        /// with a handle that is still non-zero gets a warning. Other combinations log nothing.
        /// </summary>
        internal static void GuardAgainstInconsistentState(ISolLogger logger, IntPtr opaque, ReturnCode rc, string p) {
            if (rc == ReturnCode.TALVOVIO_FAIL) {
                if((opaque != IntPtr.Zero) && logger.IsInfoEnabled) {
                    logger.Info(string.Format(">>>>>>> Freeing unmanaged resources in {0} returned {1}. Already freed", p, rc.ToString()));
                }
            }
            if ((rc == ReturnCode.TALVOVIO_OK) && (opaque != IntPtr.Zero) && logger.IsWarnEnabled) {
                logger.Warn(string.Format(">>>>>>> Opaque reference in {0} was not reset to IntPtr.Zero after a successful free", p));
            }
        }
    }
}

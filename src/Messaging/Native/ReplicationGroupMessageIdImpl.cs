/*
 * Holds a replication group message id as a native struct and hands parsing, extraction from a
 * message, formatting and ordering to MAdapter. Instances come only from Create, which parses a
 * string, or GetFromMessage, which reads the id of a native message. The private constructor
 * leaves nativeId for those calls to fill. Equality is defined through Compare, so two ids are
 * equal when the native compare reports 0.
 */
using System;
using BrireRen.Talvovio.Messaging.Native.Interop;
using BrireRen.Talvovio.Utils.Logger;
using BrireRen.Talvovio.Utils.Types;

namespace BrireRen.Talvovio.Messaging.Native
{
    [Serializable]
    internal sealed class ReplicationGroupMessageIdImpl : IReplicationGroupMessageId, IReplayStartLocation
    {
        private static readonly ISolLogger Logger = SolLogManager.GetCurrentClassSolLogger(typeof(ReplicationGroupMessageIdImpl));

        private ReplicationGroupMessageId_Struct nativeId;

        /// <summary>
        /// Null is rejected before any native call. A string the native parser refuses is passed to
        /// GuardAgainstNotOk along with the string itself.
        /// </summary>
        internal static IReplicationGroupMessageId Create(String rmidString)
        {
            if (rmidString == null)
            {
                throw new ArgumentNullException("replicationGroupMessageIdString", "Cannot create IReplicationGroupMessageId object instance without id string.");
            }
            ReplicationGroupMessageIdImpl replicationGroupMessageId = new ReplicationGroupMessageIdImpl();
            Utilities.GuardAgainstNotOk(MAdapter.MRMIDFromString(ref replicationGroupMessageId.nativeId, rmidString), "Failed to create replication group message id from string:'" + rmidString + "'", true, Logger);
            return replicationGroupMessageId;
        }

        internal static IReplicationGroupMessageId GetFromMessage(IntPtr  msgPtr)
        {
            ReplicationGroupMessageIdImpl replicationGroupMessageId = new ReplicationGroupMessageIdImpl();
            ReturnCode retCode = MAdapter.MMessageGetReplicationGroupMessageId(msgPtr, ref replicationGroupMessageId.nativeId);
            // A message with no id gives NOT_FOUND, which becomes a null result instead of an
            // error. Every other non-OK code goes to GuardAgainstNotOk.
            if (ReturnCode.TALVOVIO_NOT_FOUND == retCode)
            {
                return null; // no replication group message id, so return null
            }
            Utilities.GuardAgainstNotOk(retCode, "Failure getting replication group message id from message", true, Logger);
            return replicationGroupMessageId;
        }

        private ReplicationGroupMessageIdImpl()
        {
        }

        public override int GetHashCode()
        {
            // Hashes the native struct value, so ids whose structs hold identical field values
            // share a hash.
            return nativeId.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            IReplicationGroupMessageId otherId = obj as IReplicationGroupMessageId;
            return ((otherId != null) && (Compare(otherId) == 0));
        }

        public override String ToString()
        {
            // On failure the error is logged at error level when that level is enabled, then
            // raised as OperationErrorException, so ToString can throw.
            ReturnCode retCode = MAdapter.MRMIDToString(ref nativeId, out string rmidString);
            if (retCode != ReturnCode.TALVOVIO_OK)
            {
                String errorString = "Failed to serialize replication group message id into a string.";
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(errorString + " ReturnCode is: " + retCode.ToString());
                }
                throw new OperationErrorException(retCode, errorString, null, true);
            }
            return rmidString;
        }

        public int Compare(IReplicationGroupMessageId otherId)
        {
            Utilities.GuardAgainstNullArgument(otherId, nameof(otherId));
            // Only this implementation can be compared, because the native call needs both
            // structs. Any other IReplicationGroupMessageId gets an ArgumentException.
            if (otherId is ReplicationGroupMessageIdImpl)
            {
                ReplicationGroupMessageIdImpl otherImpl = otherId as ReplicationGroupMessageIdImpl;
                int comparison = 0;
                Utilities.GuardAgainstNotOk(MAdapter.MRMIDCompare(ref this.nativeId, ref otherImpl.nativeId, ref comparison),
                    string.Format("Failed to compare id: '{0}' to other id: '{1}'", this, otherImpl), true, Logger);
                // The native compare writes its result into comparison, which is returned unchanged;
                // 0 means equal.
                return comparison;
            }
            throw new ArgumentException("Can only compare API replication group message id object instances", nameof(otherId));
        }
    }
}

/*
 * Builds inbox topic strings and checks topic strings, all through static methods with no shared
 * state. The two inbox helpers append a fixed suffix to a base topic, "/#" for the inbox topic and
 * "/>" for the subscription. ValidateTopic and ValidateTopicLength return an error message string,
 * or null when the topic passes. isWildcarded reports whether a topic holds a ">" or "*" wildcard.
 */
using System;

namespace BrireRen.Talvovio.Messaging
{
    /// <summary>
    ///  Contains general topic routines.
    /// </summary>
    internal class TopicUtil
    {

        /// <summary>
        ///  Returns an inbox topic for this session.
        /// </summary>
        public static string GetP2PInboxTopic(string baseTopic)
        {
            return baseTopic + "/#";
        }

        /// <summary>
        ///  Returns a subscribing topic for this session.
        /// </summary>
        public static string GetP2PInboxSubscription(string baseTopic)
        {
            return baseTopic + "/>";
        }

        public static string ValidateTopic(string topicName)
        {
            if (topicName == null)
            {
                return "Topic cannot be null.";
            }

            int topicLen = topicName.Length;

            if (topicLen == 0)
            {
                return "Topic must have at least 1 character.";
            }

            if (topicLen > 250)
            {
                return "Topic can have at most 250 chracters.";
            }

            for (int i = 0; i < topicLen; i++)
            {
                Char c = topicName[i];
                if (c == '/')
                {
                    // Cannot be first, last, or preceded by '/'
                    if (i == 0 || i == topicLen - 1 || topicName[i - 1] == '/')
                    {
                        return "Topic has empty level.";
                    }
                }
                else if (c == '*')
                {
                    // cannot be followed by non '/'
                    if (i < (topicLen - 1) && topicName[i + 1] != '/')
                    {
                        return "Topic has illegal wildcard.";
                    }
                }
            }
            // Null is the success result, not an error.
            return null;
        }

        /// <summary>
        /// Makes the same null and 1 to 250 length checks as ValidateTopic, without the level or
        /// wildcard rules.
        /// </summary>
        public static string ValidateTopicLength(string topicName)
        {
            if (topicName == null)
            {
                return "Topic cannot be null.";
            }

            int topicLen = topicName.Length;

            if (topicLen == 0)
            {
                return "Topic must have at least 1 character.";
            }

            if (topicLen > 250)
            {
                return "Topic can have at most 250 chracters.";
            }
            return null;
        }

        /// <summary>
        /// topicName must not be null, since calling Equals on null throws NullReferenceException.
        /// </summary>
        public static bool isWildcarded(string topicName)
        {
            if (topicName.Equals(">"))
            {
                // ">" top-level wildcard
                return true;
            }

            int topicLength = topicName.Length;

            // The length above 2 needs at least one character before "/>". So "a/>" returns true
            // here, while "/>" alone goes on to the '*' check and returns false.
            if ((topicLength > 2) && topicName[topicLength - 2] == '/' && topicName[topicLength - 1] == '>')
            {
                // ends in "/>" topic-level wildcard
                return true;
            }

            if (topicName.IndexOf('*', 0) != -1)
            {
                // contains a "*" character
                return true;
            }
            return false;
        }
    }
}

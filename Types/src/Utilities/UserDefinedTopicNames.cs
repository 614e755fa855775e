/*
 * Holds four optional topic overrides, all empty by default. Each Is...Defined method returns true
 * only when its string is neither null nor empty, so assigning null or "" marks that override as
 * undefined again.
 */
using System;
using System.Runtime;

namespace Utilities
{
    public class UserDefinedTopicNames
    {
        public bool IsCommandTopicDefined()
        {
            return !String.IsNullOrEmpty(UserDefinedCommandTopic);
        }
        public bool IsDataTopicDefined()
        {
            return !String.IsNullOrEmpty(UserDefinedDataTopic);
        }
        public bool IsBirthTopicDefined()
        {
            return !String.IsNullOrEmpty(UserDefinedBirthTopic);
        }
        public bool IsDeathTopicDefined()
        {
            return !String.IsNullOrEmpty(UserDefinedDeathTopic);
        }

        public string UserDefinedCommandTopic { get; set; } = String.Empty;
        public string UserDefinedDataTopic { get; set; } = String.Empty;
        public string UserDefinedBirthTopic { get; set; } = String.Empty;
        public string UserDefinedDeathTopic { get; set; } = String.Empty;
    }
}

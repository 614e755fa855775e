/*
 * Converts a Newtonsoft JArray into a typed CLR array: a 2-D array when the first element is
 * itself an array, otherwise a 1-D array.
 */
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Opc.Ua.Server;
using System;

namespace MciOpcServerCore.Helpers
{
    internal static class ArrayTypeConverter
    {
        private const string JArrayTypeName = "JArray";

        internal static bool IsArray(string dataTypename)
        {
            return dataTypename == JArrayTypeName;
        }

        /// <summary>
        /// dataValue must be a JArray, or the cast throws InvalidCastException. With T=int,
        /// [[1,2],[3,4]] gives int[2,2] and [1,2] gives int[2].
        /// </summary>
        internal static object ConvertJArrayToObject<T>(object dataValue)
        {
            JArray jarrayVal = (JArray)dataValue;


            if (jarrayVal.Count > 0)
            {
                JToken firstItem = jarrayVal[0];
                // Only the first element decides the rank.
                if (IsArray(firstItem.GetType().Name))
                {
                    return jarrayVal.ToObject<T[,]>();
                }
                else
                {
                    return jarrayVal.ToObject<T[]>();
                }
            }
            else
            {
                // An empty input gives a 1-D T[0], whatever the rank the data would have had.
                return Array.Empty<T>();
            }

        }

    }
}

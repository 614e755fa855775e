namespace Core
{
    /// <summary>
    /// Hands out the index that makes each client id of this process unique.
    /// </summary>
    public static class MQTT
    {
        private static int clientIndex = 0;

        /// <summary>
        /// Returns the current index; with increment set, the next caller gets the one after it.
        /// </summary>
        public static int GetClientID(bool increment)
        {
            int index = clientIndex;
            if (increment)
            {
                clientIndex++;
            }
            return index;
        }
    }
}

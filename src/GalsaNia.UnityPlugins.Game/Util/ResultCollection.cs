namespace GalsaNia.UnityPlugins.Game.Util
{
    /// <summary>
    /// Joins several asynchronous results: the callback gets one result once every added callback has been called
    /// (Failed if any failed, else Canceled if any was canceled, else Success).
    /// </summary>
    public class ResultCollection
    {
        private ApplicationActionCompleteCallback _callback;
        private ApplicationActionResult _result = ApplicationActionResult.Success;
        private int _pending = 0;

        public ResultCollection(ApplicationActionCompleteCallback callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Each call adds one pending result. If a returned callback runs before the others are
        /// added, the count can reach 0 and the final callback fires early. Repeated calls of the
        /// same returned callback are ignored.
        /// </summary>
        public ApplicationActionCompleteCallback AddCallback()
        {
            _pending++;
            bool called = false;

            return delegate(ApplicationActionResult result)
            {
                if (called)
                    return;
                called = true;

                // Failed always wins. Canceled only replaces Success.
                if (result == ApplicationActionResult.Failed || (result == ApplicationActionResult.Canceled && _result == ApplicationActionResult.Success))
                    _result = result;

                _pending--;
                if (_pending == 0 && _callback != null)
                    _callback(_result);
            };
        }
    }
}

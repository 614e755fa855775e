/*
 * Pairs a system-ok flag with a message; both are get-only, so the constructor arguments replace
 * the initializer defaults.
 */
namespace Types
{
    public class ErrorClass
    {
        public ErrorClass(bool _state, string _message)
        {
            isSystemOk = _state;
            errorMessage = _message;
        }
        public bool isSystemOk { get; } = true;
        public string errorMessage { get; } = null;
    }
}

// Stand-in for the instrument SDK's IppCommandResult: how a command ended and what it answered.
namespace Ion.Sdk.Ipp
{
    public class IppCommandResult<T>
    {
        public bool WasCanceled { get; }
        public bool WasError { get; }
        public T Value { get; }

        internal IppCommandResult(bool wasCanceled, bool wasError, T value)
        {
            this.WasCanceled = wasCanceled;
            this.WasError = wasError;
            this.Value = value;
        }
    }
}

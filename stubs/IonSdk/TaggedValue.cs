// Stand-in for the instrument SDK's TaggedValue: one "tag=value" of an instrument's reply.
namespace Ion.Sdk.Ici.Communication.Ipp
{
    public class TaggedValue
    {
        public string Tag { get; }
        public string Value { get; }

        internal TaggedValue(string tag, string value)
        {
            this.Tag = tag;
            this.Value = value;
        }
    }
}

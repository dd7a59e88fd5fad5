// Stand-in for the host's localization helpers: ObjectWrapper.
namespace BelneLia.TorroRex.Localization
{
    public class ObjectWrapper
    {
        public ObjectWrapper(object value)
        {
            Name = value == null ? null : value.ToString();
        }

        public string Name { get; private set; }

        public string DisplayName
        {
            get { return Name; }
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            ObjectWrapper other = obj as ObjectWrapper;
            return other != null && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }
    }
}

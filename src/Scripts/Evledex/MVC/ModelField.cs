namespace Evledex.MVC
{
    public interface IViewField<T>
    {
        T Value { get; }
        IViewEvent<T> OnValueChanged { get; }
    }

    public class ModelField<T> : IViewField<T>
    {
        protected readonly string key;
        T value;

        ModelEvent<T> onValueChanged = new ModelEvent<T>();
        public IViewEvent<T> OnValueChanged { get { return onValueChanged; } }

        public T Value { get { return value; } }

        public ModelField(string key)
        {
            this.key = key;
        }

        public void SetValue(T val)
        {
            value = val;
            onValueChanged.Call(val);
        }

        // Shows the current value to the views
        public void Init()
        {
            onValueChanged.Call(value);
        }
    }

    public class ModelStringField : ModelField<string>
    {
        public ModelStringField(string key) : base(key) { }
    }

    public class ModelIntField : ModelField<int>
    {
        public ModelIntField(string key) : base(key) { }
    }

    public class ModelFloatField : ModelField<float>
    {
        public ModelFloatField(string key) : base(key) { }
    }
}

using UnityEngine;

namespace Evledex.MVC
{
    public abstract class ControllerBase<TModel, TData> : MonoBehaviour where TModel : ModelBase<TData> where TData : new()
    {
        [SerializeField]
        protected TModel model;
    }
}

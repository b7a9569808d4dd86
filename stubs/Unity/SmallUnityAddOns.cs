// Stand-ins for small Unity add-on packages the view names: UIEffect (Coffee.UIExtensions: UIEffectBase,
// UIShiny), Unity UI Extensions (UnityEngine.UI.Extensions: UIPrimitiveBase, UILineRenderer), Rotorz
// ReorderableList extras (Rotorz.Extras.Collections: a working ordered dictionary and the editor entry
// types) and Unity Standard Assets cameras (UnityStandardAssets.Cameras: target followers). Nothing is
// drawn; values are kept. Only what the view uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UnityEngine.EventSystems.UIBehaviour
    {
    }
}

namespace Coffee.UIExtensions
{
    public abstract class UIEffectBase : BaseMeshEffect
    {
    }

    public class UIShiny : UIEffectBase
    {
    }
}

namespace UnityEngine.UI.Extensions
{
    public class UIPrimitiveBase : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class UILineRenderer : UIPrimitiveBase
    {
        public float LineThickness { get; set; } = 2f;
        public Vector2[] Points { get; set; } = new Vector2[0];
    }
}

namespace Rotorz.Extras.Collections
{
    /// <summary>Editor-only wrapper type for inspector editing of a collection.</summary>
    public abstract class EditableEntry
    {
    }

    public abstract class EditableEntry<T> : EditableEntry
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class EditableEntryAttribute : Attribute
    {
        public EditableEntryAttribute(Type editableEntryType)
        {
        }
    }

    /// <summary>A dictionary that keeps its keys in insertion order.</summary>
    [Serializable]
    public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly List<TKey> _keys = new List<TKey>();
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get { return _values[key]; }
            set
            {
                if (!_values.ContainsKey(key))
                {
                    _keys.Add(key);
                }
                _values[key] = value;
            }
        }

        public ICollection<TKey> Keys
        {
            get { return _keys.ToList(); }
        }

        public ICollection<TValue> Values
        {
            get { return _keys.Select(k => _values[k]).ToList(); }
        }

        public int Count
        {
            get { return _keys.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            _values.Add(key, value);
            _keys.Add(key);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool ContainsKey(TKey key)
        {
            return _values.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return _values.TryGetValue(item.Key, out var v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
        }

        public bool Remove(TKey key)
        {
            _keys.Remove(key);
            return _values.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _values.TryGetValue(key, out value);
        }

        public void Clear()
        {
            _keys.Clear();
            _values.Clear();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var pair in this)
            {
                array[arrayIndex++] = pair;
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _keys.Select(k => new KeyValuePair<TKey, TValue>(k, _values[k])).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace UnityStandardAssets.Cameras
{
    /// <summary>
    /// Standard Assets' version also seeks out the object tagged Player when its auto-target option
    /// is on and no target is set, and runs an abstract FollowTarget step from its chosen update;
    /// this stub only keeps what SetTarget or the serialized field supplies.
    /// </summary>
    public abstract class AbstractTargetFollower : MonoBehaviour
    {
        [SerializeField] protected Transform m_Target;

        public Transform Target
        {
            get { return m_Target; }
        }

        public virtual void SetTarget(Transform newTransform)
        {
            m_Target = newTransform;
        }

        public void Reset()
        {
            m_Target = null;
        }
    }

    /// <summary>Turns its transform to face the target each LateUpdate.</summary>
    public class LookatTarget : AbstractTargetFollower
    {
        /// <summary>
        /// Standard Assets' LookatTarget limits the turn to a rotation range around its starting
        /// rotation and eases toward it at a follow speed; this one snaps straight at the target
        /// every frame.
        /// </summary>
        private void LateUpdate()
        {
            if (m_Target != null)
            {
                transform.LookAt(m_Target.position, Vector3.up);
            }
        }
    }
}

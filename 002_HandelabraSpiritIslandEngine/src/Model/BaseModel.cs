/*
 * Base for the serializable game models. It holds an identifier, a definition link that is not
 * serialized, and three separate lists of keyed int, bool and string properties. Because the lists
 * are separate, one key can hold an int, a bool and a string entry at the same time. After
 * deserialization the definition link is empty until a subclass restores it through the
 * Deserialize hook. SetChildDefinitions keeps a list of child models in step with a list of child
 * definitions, matched by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
    [Serializable]
    public abstract class BaseModel : IDeserializationCallback
    {
        public abstract string Title { get; }
        public string Identifier
        {
            get;
            protected set;
        }

        /// <summary>
        /// Each list holds entries of one value type only, and the setters and getters for a type
        /// search only their own list.
        /// </summary>
        private List<ModelProperty> _propertiesInt;
        private List<ModelProperty> _propertiesBool;
        private List<ModelProperty> _propertiesString;
        /// <summary>
        /// Excluded from serialization, so BaseDefinition reads null after deserialization until
        /// SetDefinition is called again, for example from a Deserialize override.
        /// </summary>
        [NonSerialized]
        private BaseDefinition _baseDefinition;

        public IEnumerable<ModelProperty> ModelProperties
        {
            get
            {
                // Union compares entries by reference, so every stored entry is yielded: the int
                // entries first, then the bool entries, then the string entries.
                return _propertiesInt.Union(_propertiesBool).Union(_propertiesString);
            }
        }
        public BaseDefinition BaseDefinition => _baseDefinition;

		public BaseModel()
		{
			_propertiesInt = new List<ModelProperty>();
			_propertiesBool = new List<ModelProperty>();
			_propertiesString = new List<ModelProperty>();
		}

        public BaseModel(BaseDefinition baseDefinition) : this()
        {
            SetDefinition(baseDefinition);
        }

        //Use this to set up classes without recording the entire BaseDefinition (self-referential)
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // Runs once the whole object graph has been deserialized, so an override of
            // Deserialize can safely use other deserialized objects.
            Deserialize();
        }

        protected virtual void Deserialize()
        {
        }

        public virtual void SetDefinition(BaseDefinition definition)
        {
            _baseDefinition = definition;

            // Only a null Identifier is filled in. An identifier set earlier, by a constructor or
            // an earlier definition, is kept when the definition changes.
            if (Identifier == null && definition != null)
			{
				Identifier = definition.Identifier;
			}
		}

        /// <summary>
        /// Matches models to definitions by position. Given 2 existing models and 3 definitions,
        /// models 0 and 1 get definitions 0 and 1, and a new Y is created for definition 2. Models
        /// beyond the definition count are left in place. A null list becomes a new list, and null
        /// definitions return the list unchanged.
        /// </summary>
        protected List<Y> SetChildDefinitions<T, Y>(IEnumerable<T> childDefinitions, List<Y> modelList)
            where T : BaseDefinition
            where Y : BaseModel, new()
        {
            if (modelList == null)
            {
                modelList = new List<Y>();
            }

            if (childDefinitions != null)
            {
                for (int i = 0; i < childDefinitions.Count(); i++)
                {
                    T childDefinition = childDefinitions.ElementAt(i);
                    if (modelList.Count() > i)
                    {
                        modelList[i].SetDefinition(childDefinition);
                    }
                    else
                    {
                        Y model = new Y();
                        model.SetDefinition(childDefinition);
                        modelList.Add(model);
                    }
                }
            }

            return modelList;
        }

        public void SetPropertyBool(string key, bool? value)
        {
            // Only an entry that currently holds a value is reused; otherwise a new entry is
            // appended.
            var prop = _propertiesBool.Where(p => p.Key == key && p.BoolValue.HasValue).FirstOrDefault();

            if (prop != null)
            {
                prop.BoolValue = value;
            }
            else
            {
                prop = new ModelProperty(key, null, value);
                _propertiesBool.Add(prop);
            }
        }

        public void SetPropertyInt(string key, int? value)
        {
            // Matches on key alone, so setting null keeps the entry with a null value, and
            // GetPropertyInt then returns null instead of its default.
            var prop = _propertiesInt.Where(p => p.Key == key).FirstOrDefault();

            if (prop != null)
            {
                prop.IntValue = value;
            }
            else
            {
                _propertiesInt.Add(new ModelProperty(key, value, null));
            }
        }

        public void SetPropertyString(string key, string value)
        {
            var prop = _propertiesString.Where(p => p.Key == key).FirstOrDefault();

            if (prop != null)
            {
                prop.StringValue = value;
            }
            else
            {
                _propertiesString.Add(new ModelProperty(key, null, null, value));
            }
        }

        public int? GetPropertyInt(string key, int? defaultValue = null)
        {
            var prop = _propertiesInt.Where(p => p.Key == key).FirstOrDefault();
            if (prop != null)
            {
                return prop.IntValue;
            }
            return defaultValue;
        }

        public string GetPropertyString(string key, string defaultValue = null)
        {
            // Entries whose value is null are skipped, so the caller's default is returned for
            // them.
            var prop = _propertiesString.Where(p => p.Key == key && p.StringValue != null).FirstOrDefault();
            if (prop != null)
            {
                return prop.StringValue;
            }
            return defaultValue;
        }

        public bool GetPropertyBool(string key, bool defaultValue = false)
        {
            // An entry with no value falls back to defaultValue, the same as a missing key.
            var prop = _propertiesBool.Where(p => p.Key == key && p.BoolValue.HasValue).FirstOrDefault();
            if (prop != null)
            {
                return prop.BoolValue.Value;
            }
            return defaultValue;
        }

        public void ClearProperty(string key)
        {
            var prop = _propertiesInt.Where(p => p.Key == key && p.IntValue.HasValue).FirstOrDefault();
            if (prop != null)
            {
                _propertiesInt.Remove(prop);
            }

            // At most one entry per list is removed: the first one matching the key.
            var prop2 = _propertiesBool.Where(p => p.Key == key).FirstOrDefault();
            if (prop2 != null)
            {
                _propertiesBool.Remove(prop2);
            }

            var prop3 = _propertiesString.Where(p => p.Key == key).FirstOrDefault();
            if (prop3 != null)
            {
                _propertiesString.Remove(prop3);
            }
        }

        public void IncrementProperty(string key)
        {
            // Does nothing when the key is missing or holds null; a stored 2 becomes 3.
            int? val = GetPropertyInt(key);
            if (val.HasValue)
            {
                SetPropertyInt(key, val.Value + 1);
            }
        }

        public string GetModelPropertiesFriendlyString()
        {
            // Each property is rendered by ModelProperty.ToFriendlyString, in the order
            // ModelProperties yields them.
            return ModelProperties.ToCommaList(false, false, null, m => m.ToFriendlyString());
        }

        public override string ToString()
        {
            return Title;
        }
    }
}

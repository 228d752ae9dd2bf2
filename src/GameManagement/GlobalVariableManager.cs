/*
 * Keeps named bool, int and float values in two stores, decisions and settings, both components on
 * one shared GameObject that persists across scenes. Reads insert the default for a missing key,
 * so that default is also saved later; writes and changes raise the instance's event for that type
 * with the stored value. SetValuesFromXML replaces every value from a GlobalVariables element, and
 * WriteValues builds the same shape and hands it to SaveGameManager as settings or profile state.
 */
namespace Echoes.GameManagement {
    using System;
    using System.Globalization;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using UnityEngine;

    using System.Linq;

    public class GlobalVariableManager : MonoBehaviour {
        private const string _Bools = "Bools";
        private const string _Ints = "Ints";
        private const string _Floats = "Floats";
        private const string _GlobalVariables = "GlobalVariables";

        /// <summary>
        /// Events belong to each instance, so decisions and settings notify separately.
        /// </summary>
        public event Action<string, bool> OnSetBool;
        public event Action<string, int> OnSetInt;
        public event Action<string, float> OnSetFloat;

        private static GameObject _ManagerObject = null;
        private static GlobalVariableManager _PlayerDecisions;
        private static GlobalVariableManager _PlayerSettings;

        private Dictionary<string, bool> m_GlobalBools = new Dictionary<string, bool>();
        private Dictionary<string, int> m_GlobalInts = new Dictionary<string, int>();
        private Dictionary<string, float> m_GlobalFloats = new Dictionary<string, float>();

        /// <summary>
        /// Created on first use; both stores are added to this one object.
        /// </summary>
        private static GameObject managerObject {
            get {
                if (_ManagerObject == null) {
                    _ManagerObject = new GameObject("GlobalVariables");
                }
                return _ManagerObject;
            }
        }

        public static GlobalVariableManager decisions {
            get {
                if (_PlayerDecisions == null) {
                    _PlayerDecisions = managerObject.AddComponent<GlobalVariableManager>();
                }
                return _PlayerDecisions;
            }
        }

        public static GlobalVariableManager settings {
            get {
                if (_PlayerSettings == null) {
                    _PlayerSettings = managerObject.AddComponent<GlobalVariableManager>();
                }
                return _PlayerSettings;
            }
        }

        void Awake() {
            // Only the two instances created through the static accessors survive; any other copy
            // removes itself. AddComponent runs this before the accessor stores the new instance,
            // so the holder object is what marks them.
            if (gameObject == _ManagerObject) {
                DontDestroyOnLoad(gameObject);
            } else {
                Destroy(this);
            }
         }

        public bool HasIntKey(string key) {
            return m_GlobalInts.ContainsKey(key);
        }

        public bool HasFloatKey(string key) {
            return m_GlobalFloats.ContainsKey(key);
        }

        public bool HasBoolKey(string key) {
            return m_GlobalBools.ContainsKey(key);
        }

        /// <summary>
        /// Follows the same store-on-miss rule as GetInt below.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue = false) {
            if (m_GlobalBools.ContainsKey(key)) {
                return m_GlobalBools[key];
            }

            m_GlobalBools.Add(key, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// The event fires on every call, new key or not, even when the value is unchanged.
        /// </summary>
        public void SetBoolean(string key, bool value) {
            if (m_GlobalBools.ContainsKey(key)) {
                m_GlobalBools[key] = value;
                if (OnSetBool != null) {
                    OnSetBool(key, value);
                }

                return;
            }

            m_GlobalBools.Add(key, value);
            if (OnSetBool != null) {
                OnSetBool(key, value);
            }
        }

        /// <summary>
        /// A miss stores the default: GetInt("gold", 10) on an empty store returns 10 and keeps it,
        /// so a later GetInt("gold") returns 10, not 0, and HasIntKey becomes true.
        /// </summary>
        public int GetInt(string key, int defaultValue = 0) {
            if (m_GlobalInts.ContainsKey(key)) {
                return m_GlobalInts[key];
            }

            m_GlobalInts.Add(key, defaultValue);
            return defaultValue;
        }

        public void SetInt(string key, int value) {
            if (m_GlobalInts.ContainsKey(key)) {
                m_GlobalInts[key] = value;
                if (OnSetInt != null) {
                    OnSetInt(key, value);
                }

                return;
            }

            m_GlobalInts.Add(key, value);
            if (OnSetInt != null) {
                OnSetInt(key, value);
            }
        }

        /// <summary>
        /// Adds delta to the stored value and reports the sum: gold at 5 with delta -2 becomes 3
        /// and the event gets 3. A missing key is treated as 0, so it is stored as delta itself.
        /// </summary>
        public void ChangeInt(string key, int delta)
        {
            if(m_GlobalInts.ContainsKey(key))
            {
                m_GlobalInts[key] += delta;
                if(OnSetInt != null)
                {
                    OnSetInt(key, m_GlobalInts[key]);
                }
                return;
            }

            m_GlobalInts.Add(key, delta);

            if (OnSetInt != null)
            {
                OnSetInt(key, delta);
            }
        }

        public float GetFloat(string key, float defaultValue = 0) {
            if(m_GlobalFloats.ContainsKey(key)) {
                return m_GlobalFloats[key];
            }

            m_GlobalFloats.Add(key, defaultValue);
            return defaultValue;
        }

        public void SetFloat(string key, float value) {
            if (m_GlobalFloats.ContainsKey(key)) {
                m_GlobalFloats[key] = value;
                if (OnSetFloat != null) {
                    OnSetFloat(key, value);
                }

                return;
            }

            m_GlobalFloats.Add(key, value);
            if (OnSetFloat != null) {
                OnSetFloat(key, value);
            }
        }

        /// <summary>
        /// Same rule as ChangeInt, with float addition.
        /// </summary>
        public void ChangeFloat(string key, float delta)
        {
            if (m_GlobalFloats.ContainsKey(key))
            {
                m_GlobalFloats[key] += delta;
                if (OnSetFloat != null)
                {
                    OnSetFloat(key, m_GlobalFloats[key]);
                }
                return;
            }

            m_GlobalFloats.Add(key, delta);

            if (OnSetFloat != null)
            {
                OnSetFloat(key, delta);
            }
        }

        /// <summary>
        /// Clears all three stores first, so a null element leaves them empty.
        /// </summary>
        public void SetValuesFromXML(XElement values) {
            m_GlobalBools.Clear();
            m_GlobalInts.Clear();
            m_GlobalFloats.Clear();

            if(values == null) {
                return;
            }

            // Matches elements at any depth whose parent is named Bools, for example
            // Bools/seenIntro holding True; bool.TryParse ignores case, so the True written by
            // bool.ToString reads back. Values that fail to parse are skipped, and a repeated name
            // keeps the last value.
            var bools = from el in values.Descendants() where el.Parent.Name == _Bools select el;
            foreach (var b in bools) {
                bool result;
                if(bool.TryParse(b.Value, out result)) {
                    if (m_GlobalBools.ContainsKey(b.Name.ToString())) {
                        m_GlobalBools[b.Name.ToString()] = result;
                    } else {
                        m_GlobalBools.Add(b.Name.ToString(), result);
                    }
                }
            }

            // Ints and floats follow the same pattern; only floats pass an explicit culture.
            var ints = from el in values.Descendants() where el.Parent.Name == _Ints select el;
            foreach (var i in ints) {
                int result;
                if (int.TryParse(i.Value, out result)) {
                    if (m_GlobalInts.ContainsKey(i.Name.ToString())) {
                        m_GlobalInts[i.Name.ToString()] = result;
                    } else {
                        m_GlobalInts.Add(i.Name.ToString(), result);
                    }
                }
            }

            var floats = from el in values.Descendants() where el.Parent.Name == _Floats select el;
            foreach (var f in floats) {
                float result;
                // Parsing uses the invariant culture, matching the ToString used when writing, so a
                // save reads the same under any locale.
                if (float.TryParse(f.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) {
                    if (m_GlobalFloats.ContainsKey(f.Name.ToString())) {
                        m_GlobalFloats[f.Name.ToString()] = result;
                    } else {
                        m_GlobalFloats.Add(f.Name.ToString(), result);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when SaveGameManager has no instance. Each key becomes an element name, so
        /// a key that is not a valid XML name, such as one containing a space, makes the XElement
        /// constructor throw.
        /// </summary>
        public void WriteValues(bool isSettings) {
            if(!SaveGameManager.instance) {
                return;
            }
            // The output is GlobalVariables holding Bools, Ints and Floats, each with one child
            // per key, which is the shape SetValuesFromXML reads.
            XElement globalValues = new XElement(_GlobalVariables);

            XElement bools = new XElement(_Bools);
            foreach (var item in m_GlobalBools) {
                XElement b = new XElement(item.Key);
                b.Value = item.Value.ToString();
                bools.Add(b);
            }
            globalValues.Add(bools);

            XElement ints = new XElement(_Ints);
            foreach (var item in m_GlobalInts) {
                XElement b = new XElement(item.Key);
                b.Value = item.Value.ToString();
                ints.Add(b);
            }
            globalValues.Add(ints);

            XElement floats = new XElement(_Floats);
            foreach (var item in m_GlobalFloats) {
                XElement b = new XElement(item.Key);
                b.Value = item.Value.ToString(CultureInfo.InvariantCulture);
                floats.Add(b);
            }
            globalValues.Add(floats);

            // isSettings alone picks the destination, whichever store this is.
            if(isSettings) {
                SaveGameManager.instance.AddStateToSettings(globalValues);
            } else {
                SaveGameManager.instance.AddStateToProfile(globalValues);
            }
        }
    }
}

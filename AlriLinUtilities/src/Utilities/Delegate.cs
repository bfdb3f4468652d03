/*
 * Declares void callback signatures in one static class. For each payload type (bool, float,
 * KeyCode, GameObject, string, Vector2, or none) there is a plain form and a form that takes a
 * GameObject before the payload.
 */
using UnityEngine;

namespace AlriLin.Utilities
{
    public static class Delegate
    {
        public delegate void BoolDelegate(bool value);

        public delegate void BoolGameObjectDelegate(GameObject gameObject, bool value);

        public delegate void FloatDelegate(float value);

        public delegate void FloatGameObjectDelegate(GameObject gameObject, float value);

        public delegate void KeyCodeDelegate(KeyCode value);

        public delegate void KeyCodeGameObjectDelegate(GameObject gameObject, KeyCode value);

        /// <summary>
        /// Despite the name, the payload is a GameObject, not System.Object.
        /// </summary>
        public delegate void ObjectDelegate(GameObject value);

        public delegate void ObjectGameObjectDelegate(GameObject gameObject, GameObject gameObject2);

        public delegate void StringDelegate(string value);

        public delegate void StringGameObjectDelegate(GameObject gameObject, string value);

        /// <summary>
        /// The payload is a Vector2, so only x and y are carried.
        /// </summary>
        public delegate void VectorDelegate(Vector2 value);

        public delegate void VectorGameObjectDelegate(GameObject gameObject, Vector2 value);

        public delegate void VoidDelegate();

        public delegate void VoidGameObjectDelegate(GameObject gameObject);
    }
}

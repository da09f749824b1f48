/*
 * A static registry from reference assets to live scene components, filled by each component's
 * Awake and read through the reference's Get. Entries persist until Clear empties the whole map.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.SceneElements
{
    public static class SceneElements
    {
        private static Dictionary<SceneElementReference, SceneElement> elements = new Dictionary<SceneElementReference, SceneElement>();

        public static void Clear()
        {
            elements.Clear();
        }

        public static void Register(SceneElementReference reference, SceneElement element)
        {
            SceneElement preexistingElement;
            // Under Unity's overloaded equality, a key whose earlier element has been destroyed
            // compares equal to null, so it can be registered again; a key held by a live element
            // throws.
            if (elements.TryGetValue(reference, out preexistingElement) && preexistingElement != null)
                throw new Exception(reference + " has already been registered, and maps to " + elements[reference]);

            elements[reference] = element;
        }

        public static SceneElement[] Get(SceneElementReference[] references)
        {
            var returned = new SceneElement[references.Length];

            for (int i = 0; i < references.Length; i++)
            {
                returned[i] = Get(references[i]);
            }

            return returned;
        }

        public static SceneElement Get(SceneElementReference reference)
        {
            SceneElement element;
            // A missing reference throws instead of returning null, so the array overload fails on
            // its first missing entry.
            if (!elements.TryGetValue(reference, out element))
                throw new Exception("Unable to find element for reference " + reference);

            return element;
        }
    }
}

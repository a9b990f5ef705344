using UnityEngine;

namespace MobileFPS
{
    // This will add new functionality to the Transform component.
    public static class ExtensionMethods
    {
        // This will search for a specific child with a given name recursively.
        public static Transform FindDeepChild(this Transform parent, string name)
        {
            // Direct children are checked first, then each child's subtree depth-first; the first
            // match wins, and null means no match.
            Transform result = parent.Find(name);
            if (result)
                return result;
            foreach (Transform child in parent)
            {
                result = child.FindDeepChild(name);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}

using UnityEngine;

namespace Example
{
    public static class Track
    {
        public static void Register() { }
    }
}

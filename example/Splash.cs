using UnityEngine;

namespace Example
{
    public static class Splash
    {
        public static void Register() { }
    }
}

using UnityEngine;

namespace Example
{
    public static class Karts
    {
        public static void Register() { }
    }
}

using UnityEngine;

namespace Example
{
    public static class FrontEnd
    {
        public static void Register() { }
    }
}

// The host's part: placeholder until this part of the main scene is built.
using UnityEngine;

namespace Example
{
    public static class VenueList
    {
        /// <summary>Builds this part of the main scene under the scene's canvas.</summary>
        public static void Build(Transform canvas)
        {
        }
    }
}

/*
 * Declares two callback delegate types, one taking a texture, and two enumerations of state
 * values.
 */
using Microsoft.Xna.Framework.Graphics;

namespace EMMA {
    delegate void VoidVoidDelegate();

    delegate void VoidTexture2DDelegate(Texture2D texture);

    enum StoryState {
        NotLoaded, Loaded, Running, Waiting, Done
    }

    enum NourState {
        Online, Busy, Away, InStore
    }
}

/*
 * Plays a sprite-sheet animation on this object's renderer: each frame it picks one tile of a
 * uvAnimationTileX by uvAnimationTileY grid from elapsed time, then sets the main texture's scale
 * to one tile and its offset to that tile.
 */
using UnityEngine;

public class AnimatedLine : MonoBehaviour
{

    public int uvAnimationTileX = 4;//horizontal particle count
    public int uvAnimationTileY = 16;//vertical particle count

    private float framesPerSecond = 30.0f;//animation speed

    // Update is called once per frame
    void Update()
    {

        int index = (int)(Time.time * framesPerSecond);
        index = index % (uvAnimationTileX * uvAnimationTileY);

        Vector2 size = new Vector2(1.0f / uvAnimationTileX, 1.0f / uvAnimationTileY);

        // Tiles run left to right, then row by row from the top. For example, at 2.5 s the index
        // is 75, and 75 mod 64 gives 11. That yields column 3 and row 2, so the offset is (0.75,
        // 0.8125).
        int uIndex = index % uvAnimationTileX;
        int vIndex = index / uvAnimationTileX;

        Vector2 offset = new Vector2(uIndex * size.x, 1.0f - size.y - vIndex * size.y);

        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);
    }
}

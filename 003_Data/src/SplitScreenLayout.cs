/*
 * Maps a layout preset, a screen count and a screen index to a normalized viewport rectangle, with
 * x and y measured from the bottom-left as in Unity camera rects. Preset 0 places two screens side
 * by side and preset 1 stacks them; in both presets three screens become three columns and four
 * screens a two-by-two grid. Any other combination falls back to the full screen.
 */
using UnityEngine;

public static class SplitScreenLayout
{
    public static Rect GetRect(int preset, int screenCount, int screenIndex)
    {
        switch (preset)
        {
            case 0:
                switch (screenCount)
                {
                    case 2:
                        switch (screenIndex)
                        {
                            case 0:
                                return new Rect(0, 0, .5f, 1);
                            case 1:
                                return new Rect(0.5f, 0, .5f, 1);
                        }
                        break;
                    case 3:
                        switch (screenIndex)
                        {
                            case 0:
                                // In three columns the middle one is 0.34 wide, so 0.33 + 0.34 +
                                // 0.33 covers the width exactly.
                                return new Rect(0, 0, .33f, 1);
                            case 1:
                                return new Rect(0.33f, 0, 0.34f, 1);
                            case 2:
                                return new Rect(0.67f, 0, .33f, 1);
                        }
                        break;
                    case 4:
                        switch (screenIndex)
                        {
                            case 0:
                                // Indexes 0 and 1 form the top row at y 0.5, and 2 and 3 form the
                                // bottom row.
                                return new Rect(0, 0.5f, .5f, 0.5f);
                            case 1:
                                return new Rect(0.5f, 0.5f, 0.5f, 0.5f);
                            case 2:
                                return new Rect(0, 0, 0.5f, 0.5f);
                            case 3:
                                return new Rect(0.5f, 0, 0.5f, 0.5f);
                        }
                        break;
                }
                break;
            case 1:
                switch (screenCount)
                {
                    case 2:
                        switch (screenIndex)
                        {
                            case 0:
                                // Index 0 gets the top half and index 1 the bottom half.
                                return new Rect(0, 0.5f, 1, 0.5f);
                            case 1:
                                return new Rect(0, 0, 1, 0.5f);
                        }
                        break;
                    case 3:
                        switch (screenIndex)
                        {
                            case 0:
                                return new Rect(0, 0, .33f, 1);
                            case 1:
                                return new Rect(0.33f, 0, 0.34f, 1);
                            case 2:
                                return new Rect(0.67f, 0, .33f, 1);
                        }
                        break;
                    case 4:
                        switch (screenIndex)
                        {
                            case 0:
                                return new Rect(0, 0.5f, .5f, 0.5f);
                            case 1:
                                return new Rect(0.5f, 0.5f, 0.5f, 0.5f);
                            case 2:
                                return new Rect(0, 0, 0.5f, 0.5f);
                            case 3:
                                return new Rect(0.5f, 0, 0.5f, 0.5f);
                        }
                        break;
                }
                break;
        }

        // Reached for any unknown preset, count or index, for example GetRect(0, 2, 5) or a single
        // screen.
        return new Rect(0, 0f, 1f, 1f);
    }
}

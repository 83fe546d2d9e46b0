/*
 * Holds one palette: three background colours and a list of obstacle colours, plus helpers that
 * pick obstacle colours at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameColor
{
    [System.Serializable]
    public class ColorParams
    {
        public Color background;
        public Color backgroundBottom;
        public Color backgroundSecond;
        public List<Color> obstacleColors;

        public ColorParams() { }

        public ColorParams(ColorParams cp) {
            background = cp.background;
            backgroundBottom = cp.backgroundBottom;
            backgroundSecond = cp.backgroundSecond;
            // Builds a new list so later edits to the copy leave the source palette unchanged. The
            // source list must not be null.
            obstacleColors = new List<Color>();
            for (int i = 0; i < cp.obstacleColors.Count; i++)
                obstacleColors.Add(cp.obstacleColors[i]);
        }

        public Color GetFirstObstacleColor() {
            // Throws if the list is empty.
            return obstacleColors[0];
        }

        public Color GetRandomObstacleColor() {
            // The integer Range excludes its upper bound, so every index from 0 to Count - 1 is
            // possible.
            return obstacleColors[UnityEngine.Random.Range(0, obstacleColors.Count)];
        }

        public Color GetObstacleColor(List<Color> except) {
            List<Color> choices = new List<Color>();
            foreach (Color c in obstacleColors) {
                if (!except.Contains(c))
                    choices.Add(c);
            }

            // If every colour is excluded, it falls back to any colour, so a colour is always
            // returned when the list is not empty.
            if (choices.Count > 0)
                return choices[UnityEngine.Random.Range(0, choices.Count)];
            else
                return obstacleColors[UnityEngine.Random.Range(0, obstacleColors.Count)];
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Particle3DSample
{
    /// <summary>
    /// What one particle system looks like, read from a Content/&lt;name&gt;.txt file of
    /// key=value lines (# starts a comment line). Velocities are units per second, Duration is
    /// in seconds, colours are R,G,B,A bytes (alpha not premultiplied), vectors are X,Y,Z and
    /// Blend is Additive or AlphaBlend.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName;
        public int MaxParticles;
        public float Duration;
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        public Vector3 Gravity;
        public Color MinColor;
        public Color MaxColor;
        public float MinStartSize;
        public float MaxStartSize;
        public float MinEndSize;
        public float MaxEndSize;
        public BlendState BlendState;

        /// <summary>
        /// Reads the settings from a stream of key=value lines. Every key must be present.
        /// </summary>
        public static ParticleSettings Load(Stream stream)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;
                    int split = line.IndexOf('=');
                    values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }

            ParticleSettings s = new ParticleSettings();
            s.TextureName = values["Texture"];
            s.MaxParticles = int.Parse(values["MaxParticles"], CultureInfo.InvariantCulture);
            s.Duration = ParseFloat(values["Duration"]);
            s.MinHorizontalVelocity = ParseFloat(values["MinHorizontalVelocity"]);
            s.MaxHorizontalVelocity = ParseFloat(values["MaxHorizontalVelocity"]);
            s.MinVerticalVelocity = ParseFloat(values["MinVerticalVelocity"]);
            s.MaxVerticalVelocity = ParseFloat(values["MaxVerticalVelocity"]);
            float[] g = ParseFloats(values["Gravity"]);
            s.Gravity = new Vector3(g[0], g[1], g[2]);
            s.MinColor = ParseColor(values["MinColor"]);
            s.MaxColor = ParseColor(values["MaxColor"]);
            s.MinStartSize = ParseFloat(values["MinStartSize"]);
            s.MaxStartSize = ParseFloat(values["MaxStartSize"]);
            s.MinEndSize = ParseFloat(values["MinEndSize"]);
            s.MaxEndSize = ParseFloat(values["MaxEndSize"]);
            // Fire and explosions add their light; smoke covers what is behind it.
            s.BlendState = values["Blend"] == "Additive" ? BlendState.Additive : BlendState.NonPremultiplied;
            return s;
        }

        static float ParseFloat(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        static float[] ParseFloats(string text)
        {
            return Array.ConvertAll(text.Split(','), ParseFloat);
        }

        static Color ParseColor(string text)
        {
            float[] c = ParseFloats(text);
            return new Color((int)c[0], (int)c[1], (int)c[2], (int)c[3]);
        }
    }
}

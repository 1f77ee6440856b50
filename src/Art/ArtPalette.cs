/*
 * Colours generated textures pixel by pixel. Pixel hashes the coordinates and the surface into a
 * noise value, scales a per-surface base colour by it and clamps each channel at 1, so the same
 * inputs always give the same colour.
 */
namespace PowerElec.Art {
    using System;
    using UnityEngine;

    // Procedural colour of every generated art texture: one deterministic RGB triple in [0,1] per pixel.
    internal static class ArtPalette {
        /// <summary>
        /// n takes the low ten bits of the mixed hash, giving [0,1], so v lies in [0.92,1.06];
        /// bright bases such as a 1.0 channel can exceed 1 until Math.Min clamps them.
        /// </summary>
        internal static float[] Pixel(Surface s,int x,int y){int h=x*73856093^y*19349663^(int)s*83492791,h2=h^h<<13,h3=h2^(int)((uint)h2>>17);float n=((h3^h3<<5)&1023)/1023f,v=.92f+n*.14f;switch(s){
            // The grain follows a sine along x that is bent by y, and every fifteenth column is
            // darkened to 55%.
            case Surface.Wood:v=.65f+.18f*(float)Math.Sin(x*.7f+Math.Sin(y*.07f)*.7f)+n*.16f; if(x%15==0)v*=.55f;return new[]{Math.Min(1,(.15f)*v),Math.Min(1,(.115f)*v),Math.Min(1,(.085f)*v)};
            case Surface.Copper:{
                // copper with rare greenish patches and occasional bright glints
                float r=.54f,g=.27f,b=.12f;
                // The three sines sum to at least -3, so the greenish colour replaces copper only
                // near that minimum.
                if(Math.Sin(x*.2)+Math.Sin(y*.17)+Math.Sin((x+y)*.13)< -2.05){r=.28f;g=.3f;b=.21f;}
                if((x*3+y)%39==0)v*=1.3f;
                return new[]{Math.Min(1,r*v),Math.Min(1,g*v),Math.Min(1,b*v)};}
            case Surface.Iron:return new[]{Math.Min(1,(.105f)*v),Math.Min(1,(.115f)*v),Math.Min(1,(.12f)*v)};
            case Surface.Stone:v=.78f+n*.18f+.1f*(float)Math.Sin(x*.2+y*.13);return new[]{Math.Min(1,(.31f)*v),Math.Min(1,(.30f)*v),Math.Min(1,(.28f)*v)};
            case Surface.Linen:if(x%8==0||y%8==0)v*=.87f; if(x<2||y<2)v*=.7f;return new[]{Math.Min(1,(.61f)*v),Math.Min(1,(.49f)*v),Math.Min(1,(.32f)*v)};
            case Surface.BlueCore:return new[]{Math.Min(1,.075f*v),Math.Min(1,.25f*v),Math.Min(1,.43f*v)}; case Surface.BlueGlow:return new[]{Math.Min(1,.28f*v),Math.Min(1,.65f*v),Math.Min(1,1f*v)};
            case Surface.GreenCore:return new[]{Math.Min(1,.13f*v),Math.Min(1,.38f*v),Math.Min(1,.07f*v)}; case Surface.GreenGlow:return new[]{Math.Min(1,.35f*v),Math.Min(1,1f*v),Math.Min(1,.30f*v)};
            case Surface.Amber:return new[]{Math.Min(1,.48f*v),Math.Min(1,.23f*v),Math.Min(1,.055f*v)};
            default:return new[]{Math.Min(1,1f*v),Math.Min(1,.56f*v),Math.Min(1,.12f*v)}; // warm glow
        }}
    }
}

namespace PowerElec {
    internal struct SupplySnapshot { internal bool Valid; internal float X,Y,Z,Output; internal long Updated; }
}

/*
 * Builds prop layouts as Plan objects: a turbine with a yawing head and a four-sailed rotor, three
 * lantern fixtures and a heater. Each builder adds boxes, beams, profiles, discs and bolts in
 * Surface materials, and tags every part with a group name such as "static", "yaw", "rotor" or
 * "glow". The three lantern fixtures share Chain and Lantern, which append a hanging chain and a
 * cage that sets the plan's Light and adds a collider.
 */
namespace PowerElec.Art {
    using System;
    using UnityEngine;

    internal static class Designs {
        internal static Plan Turbine() {
            Plan p = new Plan() { IsTurbine = true };
            // ring of footing stones under the tower
            for (int i = 0; i < 8; i++) { double a = i * Math.PI / 4;
                // Stones sit every 45 degrees at radius 0.93, with heights cycling over three
                // 0.025 steps, and each is turned by -a converted to degrees.
                p.Box(Surface.Stone, new V((float)Math.Cos(a) * 0.93F, 0.15F, (float)Math.Sin(a) * 0.93F), new V(0.63F, 0.3F + i % 3 * 0.025F, 0.44F), "static", 0, true, (float)(-a * 180 / Math.PI)); }
            // Four legs run inward from the corners (±0.8, 0.22, ±0.7) to (±0.27, 4.55, ±0.27),
            // under the iron cap.
            foreach (int x in new[] { -1, 1 }) foreach (int z in new[] { -1, 1 }) { var b=new V(x*.8f,.22f,z*.7f); var t=new V(x*.27f,4.55f,z*.27f); p.Beam(Surface.Wood,b,t,.25f,"static",true); // squat truss, never a broad tower base
                // f is the fraction along a leg that rises 4.33 from y 0.22, so each copper band
                // sits on its leg; for hh 1.9, f≈0.388 and the band's x is about ±0.59.
                foreach(float hh in new[]{.52f,1.9f,3.65f}){float f=(hh-.22f)/4.33f;var j=b+(t-b)*f;p.Box(Surface.Copper,j,new V(.29f,.105f,.29f),"static",0,false);p.Bolt(j+new V(0,0,-.155f),.035f);} }
            // lattice between the struts; thin horizontal courses also show the square plan from above
            foreach(float hh in new[]{.55f,2.05f,3.6f}){float f=(hh-.22f)/4.33f,r=.8f-f*.53f;foreach(int s in new[]{-1,1}){p.Box(Surface.Wood,new V(0,hh,s*r),new V(r*2+.18f,.16f,.19f),"static",0,true);}
                foreach(int s in new[]{-1,1}){p.Box(Surface.Wood,new V(s*r,hh,0),new V(.19f,.16f,r*2+.18f),"static",0,true);}}
            // diagonal rake struts between the legs
            foreach(int z in new[]{-1,1}){p.Beam(Surface.Wood,new V(-.75f,.6f,z*.7f),new V(.51f,2.05f,z*.51f),.11f,"static",false); p.Beam(Surface.Wood,new V(.75f,.6f,z*.7f),new V(-.51f,2.05f,z*.51f),.11f,"static",false);p.Beam(Surface.Wood,new V(-.5f,2.1f,z*.5f),new V(.29f,3.7f,z*.29f),.1f,"static",false);}
            p.Box(Surface.Iron,new V(0,4.48f,0),new V(.72f,.28f,.72f),"static",0,false);
            // yawing head: copper collar and ribs, iron drum and an amber lamp on the front
            p.Disc(Surface.Copper, new V(0,0,.10f), 12, new float[]{-.25f,-.19f,.19f,.25f}, new float[]{.39f,.43f,.43f,.39f}, "yaw");
            for(int i=0;i<7;i++) p.Disc(Surface.Copper,new V(0,0,-.05f+i*.09f),12,new float[]{-.018f,.018f},new float[]{.36f,.36f},"yaw");
            p.Disc(Surface.Iron,new V(0,0,.2f),12,new float[]{-.375f,.375f},new float[]{.33f,.33f},"yaw");
            p.Box(Surface.Amber,new V(0,0,-.195f),new V(.2f,.2f,.04f),"yaw",0,false);
            // rotor hub and four arms, each carrying a canvas sail
            p.Disc(Surface.Copper, new V(0,0,0), 12, new float[]{-.14f,-.1f,.1f,.14f}, new float[]{.27f,.33f,.33f,.27f}, "rotor");
            // Arms start at 25 degrees and step by 90; R rotates a point about the Z axis by that
            // angle, which places arm parts given in unrotated coordinates.
            for(int i=0;i<4;i++){float a=i*90+25;double rad=a*Math.PI/180;Func<V,V>R=v=>new V(v.X*(float)Math.Cos(rad)-v.Y*(float)Math.Sin(rad),v.X*(float)Math.Sin(rad)+v.Y*(float)Math.Cos(rad),v.Z);
                // The arm is centred at 1.34, half its 2.68 length, so it reaches outward from the
                // hub.
                p.Box(Surface.Wood,R(new V(0,1.34f,0)),new V(.10f,2.68f,.10f),"rotor",a,false);
                // canvas sail with a front and a back face
                var sail=new Draft();V ro=new V(.10f,.76f,-.015f),ti=new V(.77f,2.42f,-.015f),tr=new V(-.12f,2.42f,-.015f),rt=new V(-.11f,.76f,-.015f);
                // The back face lies 0.03 further along z and lists the same corners in the
                // opposite order.
                sail.Face(new[]{ro,rt,tr,ti});sail.Face(new[]{ro+new V(0,0,.03f),ti+new V(0,0,.03f),tr+new V(0,0,.03f),rt+new V(0,0,.03f)});
                // The sail keeps its local corners and is given the arm angle a, instead of being
                // passed through R.
                p.Add(sail,Surface.Linen,default(V),"rotor",a,0);
                p.Beam(Surface.Wood,R(new V(-.13f,2.44f,0)),R(new V(.79f,2.44f,0)),.065f,"rotor",false);
                // Five iron pegs sit 0.14 apart along the crossbar, from x 0.05 to 0.61 before
                // rotation.
                for(int k=0;k<5;k++)p.Box(Surface.Iron,R(new V(.05f+k*.14f,2.44f,-.042f)),new V(.025f,.12f,.025f),"rotor",a,false); }
            // dynamo box
            p.Box(Surface.Copper,default(V),new V(.18f,.18f,.12f),"dynamo",0,false);
            return p;
        }

        /// <summary>
        /// Hoops hang 0.09 apart downward from top, and the boolean flag alternates per link,
        /// starting true.
        /// </summary>
        static void Chain(Plan p,V top,int count){for(int i=0;i<count;i++)p.Hoop(top+new V(0,-i*.09f,0),.055f,.011f,i%2==0,"static");}
        /// <summary>
        /// Every lantern dimension, the bolt offsets included, is multiplied by scale, and the call
        /// overwrites the plan's Light with center.
        /// </summary>
        static void Lantern(Plan p,V center,float scale){
            // Hexagonal cage: copper caps, an iron swivel on top and six iron bars around an amber core
            // with a glow shell.
            p.Profile(Surface.Copper,center,6,new float[]{-.32f*scale,-.29f*scale,-.24f*scale},new float[]{.17f*scale,.30f*scale,.25f*scale},"static",0);
            p.Profile(Surface.Copper,center,6,new float[]{.24f*scale,.28f*scale,.43f*scale,.47f*scale},new float[]{.26f*scale,.33f*scale,.13f*scale,.08f*scale},"static",0);
            p.Profile(Surface.Iron,center+new V(0,.48f*scale,0),8,new float[]{-.02f*scale,.025f*scale},new float[]{.08f*scale,.06f*scale},"static",0);
            // Each of the six bars is two beams that bow out from radius 0.21 at ±0.24 to 0.27 at
            // the centre height.
            for(int i=0;i<6;i++){double a=2*Math.PI*i/6;V v0=center+new V((float)Math.Cos(a)*.21f*scale,-.24f*scale,(float)Math.Sin(a)*.21f*scale),v1=center+new V((float)Math.Cos(a)*.27f*scale,0,(float)Math.Sin(a)*.27f*scale),v2=center+new V((float)Math.Cos(a)*.21f*scale,.24f*scale,(float)Math.Sin(a)*.21f*scale);p.Beam(Surface.Iron,v0,v1,.028f*scale,"static",false);p.Beam(Surface.Iron,v1,v2,.028f*scale,"static",false);}
            p.Bolt(center+new V(0,-.274f,-.253f)*scale,.018f*scale); p.Bolt(center+new V(0,.29f,-.29f)*scale,.018f*scale);
            float[]h={-.23f*scale,-.15f*scale,.14f*scale,.23f*scale},ra={.035f*scale,.10f*scale,.09f*scale,.025f*scale};
            p.Profile(Surface.Amber,center,6,h,ra,"static",0);
            // The glow shell reuses the amber profile's heights with radii 4% larger, so it just
            // encloses the core.
            float[]g=Array.ConvertAll(ra,v=>v*1.04f);
            p.Profile(Surface.Glow,center,6,h,g,"glow",0);
            p.Light=center;p.Colliders.Add(new HitBox{Position=center,Size=new V(.57f,.8f,.57f)*scale});
        }
        internal static Plan Pendant(){
            // flat iron crown with a short chain down to the lantern
            var p=new Plan(); p.Box(Surface.Iron,new V(0,-.025f,0),new V(.24f,.05f,.24f),"static",0,true);p.Bolt(new V(0.125f*.6f,-.025f,-.21f*.6f),.022f);
            // The lowest of the three hoops is at y -0.29, meeting the swivel top at -0.8 + 0.505
            // = -0.295.
            Chain(p,new V(0,-.11f,0),3);Lantern(p,new V(0,-.8f,0),1);return p;}
        internal static Plan Wall() {
            var p = new Plan();
            p.Box(Surface.Copper, new V(0,0,.04f), new V(.25f,.56f,.075f), "static", 0, true); // vertical mounting plate; the arm starts here
            foreach(float x in new[]{-.075f,.075f}) foreach(float y in new[]{-.2f,.2f}) p.Bolt(new V(x,y,-.004f), .025f);
            // The arm path rises and bends forward to end at z -0.48, where the chain and lantern
            // hang.
            var path=new[]{new V(0,.17f,0),new V(0,.27f,-.13f),new V(0,.29f,-.32f),new V(0,.22f,-.48f)};
            for(int i=0;i<path.Length-1;i++) p.Beam(Surface.Iron,path[i],path[i+1],.055f,"static",false); // bent iron arm
            p.Beam(Surface.Iron,new V(0,-.14f,-.015f),new V(0,.27f,-.3f),.035f,"static",false); // brace under the arm
            Chain(p,new V(0,.14f,-.48f),1);Lantern(p,new V(0,-.4f,-.48f),.88f);return p;
        }
        internal static Plan Garden(float nativeHeight){
            // Stone footing and a wooden post with copper bands, scaled to the native height.
            if(float.IsNaN(nativeHeight)||float.IsInfinity(nativeHeight)||nativeHeight<.5f||nativeHeight>8f)throw new ArgumentOutOfRangeException("nativeHeight");
            var p=new Plan();p.Box(Surface.Stone,new V(0,.1f,0),new V(.55f,.20f,.55f),"static",0,true);p.Box(Surface.Wood,new V(0,1.38f,0),new V(.2f,2.56f,.2f),"static",0,true);
            foreach(float y in new[]{.30f,1.95f,2.55f}){p.Box(Surface.Copper,new V(0,y,0),new V(.24f,.09f,.24f),"static",0,false);p.Bolt(new V(0,y,-.13f),.027f);}
            // crossarm with an iron brace; the lantern hangs from its end
            p.Box(Surface.Wood,new V(.32f,2.62f,0),new V(.92f,.15f,.16f),"static",0,true);p.Beam(Surface.Iron,new V(.02f,1.98f,0),new V(.62f,2.55f,0),.045f,"static",false);
            // Scaling is the last step, using the factor nativeHeight / StaticHeight, and it runs
            // after every part, the lantern included, has been added.
            Chain(p,new V(.66f,2.5f,0),2);Lantern(p,new V(.66f,1.92f,0),.85f); p.Scale(nativeHeight / p.StaticHeight); return p;
        }
        internal static Plan Heater() {
            Plan p = new Plan { IsHeater = true, Radius = 4, Intensity = .80f };
            // Eight stones at radius 0.42 alternate between heights 0.18 and 0.20 and turn 45
            // degrees per step.
            for(int i=0;i<8;i++){double a=i*Math.PI/4; p.Box(Surface.Stone,new V((float)Math.Cos(a)*.42f,.09f,(float)Math.Sin(a)*.42f),new V(.35f,.18f+i%2*.02f,.28f),"static",0,true,i*45);}
            p.Profile(Surface.Iron,new V(0,.20f,0),8,new[]{0,.06f,.72f,.78f},new[]{.37f,.41f,.41f,.37f},"static");
            p.Profile(Surface.Copper,new V(0,.20f,0),8,new[]{.025f,.045f,.11f},new[]{.44f,.46f,.44f},"static");
            p.Profile(Surface.Copper,new V(0,.20f,0),8,new[]{.7f,.77f,.8f},new[]{.44f,.46f,.40f},"static");
            p.Box(Surface.Iron,new V(0,.6f,-.405f),new V(.49f,.61f,.11f),"static",0,false);
            // amber core with a glow shell in front of the firebox
            p.Profile(Surface.Amber,new V(0,.6f,-.475f),6,new[]{-.23f,-.15f,.16f,.23f},new[]{.04f,.125f,.12f,.035f},"static");
            // The shell uses the same heights as the amber core with slightly larger radii, under
            // the "glow" tag.
            p.Profile(Surface.Glow,new V(0,.6f,-.475f),6,new[]{-.23f,-.15f,.16f,.23f},new[]{.042f,.13f,.125f,.036f},"glow");
            for(int i=-2;i<=2;i++)p.Box(Surface.Iron,new V(i*.09f,.6f,-.58f),new V(.028f,.55f,.035f),"static",0,false); // vertical vents read as mesh depth
            // Two copper straps cross the firebox front at y 0.30 and 0.90, and each is bolted at
            // x ±0.23.
            foreach(float y in new[]{.30f,.9f}){p.Box(Surface.Copper,new V(0,y,-.495f),new V(.54f,.065f,.12f),"static",0,false);foreach(float x in new[]{-.23f,.23f})p.Bolt(new V(x,y,-.56f),.022f);}
            p.Colliders.Add(new HitBox{Position=new V(0,.58f,-.04f),Size=new V(.9f,.8f,1.02f)});
            p.Light=new V(0,.65f,-.65f);
            return p;
        }
    }
}

/*
 * Draws a progress bar as two rounded pills: a dark track filling the rect and, inset by 2 units,
 * a lighter fill whose width is value times the inner width. SetValue clamps the amount and marks
 * vertices dirty so OnPopulateMesh rebuilds the mesh.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon
{
    [RequireComponent(typeof(CanvasRenderer))]
    public sealed class ResultBarGraphic:MaskableGraphic
    {
        [Range(0,1)] public float value;
        public Color fill=new Color(.42f,.83f,.96f);

        public void SetValue(float amount)
        {
            value=Mathf.Clamp01(amount);
            SetVerticesDirty();
        }

        void Pill(VertexHelper vh,Rect r,Color bottom,Color top)
        {
            if(r.width<=0)return;
            int first=vh.currentVertCount;
            const int segments=10;
            // Radius is capped by half the width too, so a very short fill shrinks to a circle
            // instead of overlapping its corners.
            float radius=Mathf.Min(r.height*.5f,r.width*.5f);
            for(int corner=0;corner<4;corner++)
            {
                float cx=corner<2?r.xMax-radius:r.xMin+radius;
                float cy=corner==0||corner==3?r.yMax-radius:r.yMin+radius;
                var center=new Vector2(cx,cy);
                // Corners go top-right, bottom-right, bottom-left, top-left, each sweeping 90°
                // clockwise in 11 points, so the convex outline has 44 points fanned from the
                // first.
                float start=corner==2?-90:corner==1?0:corner==0?90:-180;
                for(int segment=0;segment<=segments;segment++)
                {
                    float angle=(start-segment*90/(float)segments)*Mathf.Deg2Rad;
                    var local=center+new Vector2(Mathf.Cos(angle),Mathf.Sin(angle))*radius;
                    vh.AddVert(local,Color.Lerp(bottom,top,Mathf.InverseLerp(r.yMin,r.yMax,local.y)),Vector2.zero);
                }
            }
            int pointsPerCorner=segments+1;
            for(int i=1;i<pointsPerCorner*4-1;i++)
                vh.AddTriangle(first,first+i,first+i+1);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var r=GetPixelAdjustedRect();
            Pill(vh,r,new Color(.07f,.11f,.19f),new Color(.23f,.29f,.41f));
            r.xMin+=2;r.xMax-=2;r.yMin+=2;r.yMax-=2;
            // For a 200-wide bar at value 0.5 the inner 196 becomes a 98-wide fill; at value 0 the
            // width check in Pill skips the fill entirely.
            r.width*=value;
            Pill(vh,r,Color.Lerp(fill,Color.black,.17f),Color.Lerp(fill,Color.white,.30f));
        }
    }
}

/*
 * HudPlateGraphic draws a rounded plate as stacked convex polygons: a dark shadow 2 units down, a
 * lighter body, a darker body inset by 1.5 that leaves a thin border, and an optional accent strip
 * cut from the left of that body. HudStatusPanelGraphic widens its rect to the left by underlap.
 * It draws a 1.5-wide border ring of quads, a gradient fill and two divider lines, with alpha
 * lowered by transparency. HudStatusPanelLayout places the heart row in the upper half and the
 * resource row in the lower half. It re-lays them out only when flagged or when size or insets
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon {
// Общая плашка HUD: слоистая заливка, обводка и акцентная полоса.
[RequireComponent(typeof(CanvasRenderer))]
public sealed class HudPlateGraphic : MaskableGraphic {
    public float radius=22; public bool showAccent; public float accentWidth=60;
    public Color accentColor=new Color(.20f,.68f,.81f);
    /// <summary>
    /// The radius is capped at half the shorter side (22 on a 30-tall rect gives 15). Each corner
    /// adds 11 points 9° apart, clockwise from the top-right, 44 in all. The result is convex, so
    /// Fill can fan it.
    /// </summary>
    static List<Vector2> Outline(Rect r,float radius){
        var points=new List<Vector2>();float rr=Mathf.Min(radius,r.width*.5f,r.height*.5f);
        for(int corner=0;corner<4;corner++){
            var c=new Vector2(corner<2?r.xMax-rr:r.xMin+rr,corner==0||corner==3?r.yMax-rr:r.yMin+rr);
            float start=corner==1?0:corner==2?-90:corner==3?-180:90;
            for(int s=0;s<=10;s++){float a=(start-s*9)*Mathf.Deg2Rad;points.Add(c+new Vector2(Mathf.Cos(a),Mathf.Sin(a))*rr);}
        }
        return points;
    }
    /// <summary>
    /// Clips the closed polygon to x ≤ limit, starting from the last point to close the loop. An
    /// edge point is added wherever an edge crosses the line. A crossing means the x values differ,
    /// so the division is never by zero. Example: x 0 to 100 with limit 60 gives t .6.
    /// </summary>
    static List<Vector2> ClipLeft(List<Vector2> points,float limit){
        var result=new List<Vector2>();var previous=points[points.Count-1];
        foreach(var point in points){
            bool prev=previous.x<=limit,cur=point.x<=limit;
            if(prev!=cur)result.Add(Vector2.Lerp(previous,point,(limit-previous.x)/(point.x-previous.x)));
            if(cur)result.Add(point);previous=point;
        }
        return result;
    }
    /// <summary>
    /// Fans triangles from the first vertex and colours each point by its height in r, multiplied
    /// by the graphic's colour.
    /// </summary>
    void Fill(VertexHelper vh,List<Vector2> points,Rect r,Color bottom,Color top){
        int start=vh.currentVertCount;
        foreach(var point in points)vh.AddVert(point,Color.Lerp(bottom,top,Mathf.InverseLerp(r.yMin,r.yMax,point.y))*color,Vector2.zero);
        for(int i=1;i<points.Count-1;i++)vh.AddTriangle(start,start+i,start+i+1);
    }
    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();var r=GetPixelAdjustedRect();
        // The shadow is added first so the later layers draw over it.
        var shadow=r;shadow.y-=2;Fill(vh,Outline(shadow,radius),shadow,new Color(.015f,.035f,.08f,.4f),new Color(.015f,.035f,.08f,.4f));
        Fill(vh,Outline(r,radius),r,new Color(.25f,.34f,.51f),new Color(.39f,.49f,.68f));
        // Shrinking by 1.5 on each side leaves the lighter layer showing as the border.
        r.xMin += 1.5f;
        r.xMax -= 1.5f; r.yMin += 1.5f; r.yMax -= 1.5f;
        var outline=Outline(r,Mathf.Max(0,radius-1.5f));
        Fill(vh,outline,r,new Color(.045f,.085f,.17f,.97f),new Color(.105f,.18f,.3f,.97f));
        // The accent covers accentWidth from the inner left edge, reusing the inner outline so its
        // corners match.
        if(showAccent)Fill(vh,ClipLeft(outline,r.xMin+accentWidth),r,Color.Lerp(new Color(.045f,.085f,.17f),accentColor,.72f),accentColor);
    }
}
// Единая плашка героя на главном экране и нижняя панель уровня.
[RequireComponent(typeof(CanvasRenderer))]
public sealed class HudStatusPanelGraphic : MaskableGraphic {
    [Tooltip("0 — непрозрачная, 1 — невидимая. Сердца, иконки и числа остаются яркими.")]
    [Range(0,1)][InspectorName("Прозрачность панели")]
    public float transparency=.15f; public float radius=26;
    [InspectorName("Заход под миникарту"),Min(0)]public float underlap=78;
    [InspectorName("Отступ содержимого слева"),Min(0)]public float contentInset=16;
    [InspectorName("Отступ справа"),Min(0)]public float rightPadding=16;
    /// <summary>
    /// Same clockwise outline, but 13 points per corner 7.5° apart, 52 in all.
    /// </summary>
    static List<Vector2> Outline(Rect r,float radius){
        var points=new List<Vector2>();float rr=Mathf.Min(radius,r.width*.5f,r.height*.5f);
        for(int corner=0;corner<4;corner++){
            var c=new Vector2(corner<2?r.xMax-rr:r.xMin+rr,corner==0||corner==3?r.yMax-rr:r.yMin+rr);
            float start=corner==1?0:corner==2?-90:corner==3?-180:90;
            for(int s=0;s<=12;s++){float a=(start-s*7.5f)*Mathf.Deg2Rad;points.Add(c+new Vector2(Mathf.Cos(a),Mathf.Sin(a))*rr);}
        }
        return points;
    }
    /// <summary>
    /// Example: transparency .15 scales alpha by .85. Per the tooltip, only the panel fades, not
    /// the icons on it.
    /// </summary>
    Color Tint(Color c){c*=color;c.a*=1-Mathf.Clamp01(transparency);return c;}
    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();var r=GetPixelAdjustedRect();var wide=r;wide.xMin-=underlap;
        var outline=Outline(wide,radius);
        // Тонкая однородная обводка и закруглённые углы при любой ширине.
        var borderRect=wide;borderRect.xMin+=1.5f;borderRect.xMax-=1.5f;borderRect.yMin+=1.5f;borderRect.yMax-=1.5f;
        var inner=Outline(borderRect,Mathf.Max(0,radius-1.5f));
        // Outer and inner outlines have the same point count, so points with the same index pair
        // into quads. next wraps the last quad back to point 0.
        for(int i=0;i<outline.Count;i++){
            int next=(i+1)%outline.Count,start=vh.currentVertCount;Color border=Tint(new Color(.34f,.44f,.64f));
            vh.AddVert(outline[i],border,Vector2.zero);vh.AddVert(outline[next],border,Vector2.zero);
            vh.AddVert(inner[next],border,Vector2.zero);vh.AddVert(inner[i],border,Vector2.zero);
            vh.AddTriangle(start,start+1,start+2);vh.AddTriangle(start,start+2,start+3);
        }
        int fill=vh.currentVertCount;
        // The fill uses the inner outline, so it sits inside the ring without overlap.
        foreach(var point in inner)vh.AddVert(point,Tint(Color.Lerp(new Color(.045f,.085f,.17f),new Color(.105f,.18f,.3f),Mathf.InverseLerp(wide.yMin,wide.yMax,point.y))),Vector2.zero);
        for(int i=1;i<inner.Count-1;i++)vh.AddTriangle(fill,fill+i,fill+i+1);
        Color line=Tint(new Color(.43f,.53f,.72f,.8f));float lineY=r.center.y;float lineCenter=r.center.x;
        MapMesh.Line(vh,new Vector2(wide.xMin+20,lineY),new Vector2(wide.xMax-rightPadding,lineY),2,line);
        // The vertical line is drawn only when it would be longer than 4 units. Example: centre 0
        // and yMin -30 give -12 > -14, so it runs from -12 to -14.
        if(lineY-12>wide.yMin+16)MapMesh.Line(vh,new Vector2(lineCenter,lineY-12),new Vector2(lineCenter,wide.yMin+16),2,line);
    }
}
// Раскладывает ряды сердец и ресурсов по плашке с учётом её отступов.
[ExecuteAlways][RequireComponent(typeof(HudStatusPanelGraphic))]
public sealed class HudStatusPanelLayout : MonoBehaviour {
    public HudStatusPanelGraphic surface; public RectTransform heartRow,resourceRow;
    /// <summary>
    /// previous stores width, height, contentInset and rightPadding from the last layout.
    /// </summary>
    bool dirty=true; Vector4 previous;
    void OnEnable(){dirty=true;}
    void OnRectTransformDimensionsChange(){dirty=true;}
    void OnValidate(){dirty=true;}
    /// <summary>
    /// Comparing against previous catches inspector edits to the graphic's insets that don't flag
    /// this component, in edit mode too.
    /// </summary>
    void LateUpdate(){
        if(!surface)return;
        var panel=((RectTransform)transform).rect;var state=new Vector4(panel.width,panel.height,surface.contentInset,surface.rightPadding);
        if(dirty||state!=previous)Refresh();
    }
    public void Refresh(){
        if(!surface||!heartRow||!resourceRow)return;dirty=false;
        // The heart row fills the upper half, between the left inset and the right padding.
        heartRow.anchorMin=new Vector2(0,.5f);heartRow.anchorMax=Vector2.one;
        heartRow.offsetMin=new Vector2(surface.contentInset,0);heartRow.offsetMax=new Vector2(-surface.rightPadding,0);
        resourceRow.anchorMin=Vector2.zero;resourceRow.anchorMax=new Vector2(1,.5f);
        // The resource row fills the lower half, 14 up from the bottom and 10 below the centre.
        resourceRow.offsetMin=new Vector2(surface.contentInset,14);resourceRow.offsetMax=new Vector2(-surface.rightPadding,-10);
        var panel=((RectTransform)transform).rect;previous=new Vector4(panel.width,panel.height,surface.contentInset,surface.rightPadding);
    }
}
}

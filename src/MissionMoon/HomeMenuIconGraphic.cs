/*
 * HomeMenuIconGraphic builds an icon mesh from shapes placed in fractions of its rect. With film
 * set it draws a frame with three holes on each side and a play triangle; without it, only a
 * triangle. HomeMenuView writes the home subtitle from the last world and its stop, and shows the
 * back and exit buttons according to which menu panel is active. It redraws on enable and on
 * language change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MissionMoon {
[RequireComponent(typeof(CanvasRenderer))]
public sealed class HomeMenuIconGraphic : MaskableGraphic {
    public bool film;
    /// <summary>
    /// x, y, w and h are fractions of the pixel-adjusted rect. For a rect 200 wide, x .08 and w .09
    /// span 16 to 34 pixels from the left.
    /// </summary>
    void Rect(VertexHelper v,float x,float y,float w,float h,Color c){
        var a=GetPixelAdjustedRect();int i=v.currentVertCount;
        v.AddVert(new Vector2(a.xMin+x*a.width,a.yMin+y*a.height),c,Vector2.zero);
        v.AddVert(new Vector2(a.xMin+(x+w)*a.width,a.yMin+y*a.height),c,Vector2.zero);
        v.AddVert(new Vector2(a.xMin+(x+w)*a.width,a.yMin+(y+h)*a.height),c,Vector2.zero);
        v.AddVert(new Vector2(a.xMin+x*a.width,a.yMin+(y+h)*a.height),c,Vector2.zero);
        v.AddTriangle(i,i+1,i+2);v.AddTriangle(i,i+2,i+3);
    }
    protected override void OnPopulateMesh(VertexHelper v) {
        v.Clear();var rect=GetPixelAdjustedRect();Color c=color;
        if(film){
            Rect(v,.02f,.03f,.96f,.94f,c);
            Color accent=new Color(.99f,.84f,.49f);
            // The holes start at y .13, .41 and .69 and are each .14 tall, so the top one ends at
            // .83.
            for(int i=0;i<3;i++){Rect(v,.08f,.13f+i*.28f,.09f,.14f,accent);Rect(v,.83f,.13f+i*.28f,.09f,.14f,accent);}
            int p=v.currentVertCount;
            v.AddVert(new Vector2(rect.xMin+rect.width*.38f,rect.yMin+rect.height*.2f),accent,Vector2.zero);
            v.AddVert(new Vector2(rect.xMin+rect.width*.38f,rect.yMin+rect.height*.8f),accent,Vector2.zero);
            v.AddVert(new Vector2(rect.xMin+rect.width*.72f,rect.yMin+rect.height*.5f),accent,Vector2.zero);v.AddTriangle(p,p+1,p+2);return;
        }
        // Indices 0–2 are valid here because Clear emptied the helper and this branch adds only
        // three vertices.
        v.AddVert(new Vector2(rect.xMin+rect.width*.18f,rect.yMin),c,Vector2.zero);
        v.AddVert(new Vector2(rect.xMin+rect.width*.18f,rect.yMax),c,Vector2.zero);
        v.AddVert(new Vector2(rect.xMax,rect.center.y),c,Vector2.zero);v.AddTriangle(0,1,2);
    }
}
public sealed class HomeMenuView : MonoBehaviour {
    public LunarMenu menu;
    public Text journeySubtitle;
    public HomeExitConfirmation exitConfirmation;
    public Vector2 mapSettingsPosition=new Vector2(1740,-27);
    void OnEnable(){GameText.LanguageChanged+=Refresh;Refresh();}
    void OnDisable(){GameText.LanguageChanged-=Refresh;}
    public void Refresh(){
        if(!menu||!menu.content||!journeySubtitle)return;
        // One index both selects the world and, plus one, becomes the printed level number.
        int worldIndex=WorldMapProgress.LastWorld(menu.content);var world=menu.content.worlds[worldIndex];
        // Example: world index 1 and stop 3 give "Title · Уровень 2–3".
        journeySubtitle.text=world.LocalizedTitle+" · "+GameText.T("menu.level","Уровень")+" "+(worldIndex+1)+"–"+WorldMapProgress.Stop(world);
        RefreshNavigation();
    }
    public void RefreshNavigation(){
        if(!menu)return;bool home=menu.home&&menu.home.activeSelf;
        // Back appears only away from home, and only while the world panel is active.
        if(menu.back)menu.back.gameObject.SetActive(!home&&menu.world&&menu.world.activeSelf);
        if(exitConfirmation&&exitConfirmation.open)exitConfirmation.open.gameObject.SetActive(home);
        // Leaving home closes an open quit dialog.
        if(!home&&exitConfirmation&&exitConfirmation.IsOpen)exitConfirmation.Hide();
        // The settings button is moved to the set position on every refresh.
        if(menu.worldSettingsButton)((RectTransform)menu.worldSettingsButton.transform).anchoredPosition=mapSettingsPosition;
    }
}
}

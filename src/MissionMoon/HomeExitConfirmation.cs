/*
 * Runs a yes/no quit dialog on the home screen. Bind wires the four buttons once, either from
 * Start or from an earlier caller. Show opens the modal only while the menu's home panel is active
 * and no dialogue is open. Hide closes it and hands selection back to the open button. Labels
 * update on enable and on every language change. Escape closes an open modal, and confirming saves
 * through GameSaveStore, then quits.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

namespace MissionMoon {
public sealed class HomeExitConfirmation : MonoBehaviour {
    public LunarMenu menu;
    public GameObject modal;
    public Button open,no,yes,close;
    public Text title,question,noLabel,yesLabel;
    bool bound;
    public bool IsOpen=>modal&&modal.activeSelf;
    void OnEnable(){GameText.LanguageChanged+=RefreshText;RefreshText();}
    /// <summary>
    /// Disabling closes the modal so it is not already open the next time the component is enabled.
    /// </summary>
    void OnDisable(){GameText.LanguageChanged-=RefreshText;if(modal)modal.SetActive(false);}
    void Start(){Bind();}
    public void Bind() {
        // The flag stops a second call from adding duplicate listeners.
        if(bound)return;bound=true;
        open.onClick.AddListener(Show);no.onClick.AddListener(Hide);close.onClick.AddListener(Hide);
        yes.onClick.AddListener(ConfirmExit);Hide();RefreshText();
    }
    void Update(){
        var keyboard=Keyboard.current;
        if(IsOpen&&keyboard!=null&&keyboard.escapeKey.wasPressedThisFrame)Hide();
    }
    public void Show() {
        if(!menu||!menu.home||!menu.home.activeSelf||(menu.dialogue&&menu.dialogue.IsOpen))return;
        // Preselecting "no" means a keyboard or gamepad submit declines the quit by default.
        modal.SetActive(true);RefreshText();if(EventSystem.current)EventSystem.current.SetSelectedGameObject(no.gameObject);
    }
    public void Hide() {
        if(modal)modal.SetActive(false);
        if(EventSystem.current&&open&&open.gameObject.activeInHierarchy)EventSystem.current.SetSelectedGameObject(open.gameObject);
    }
    void RefreshText(){
        if(title)title.text=GameText.T("menu.quit.title","Выход");
        if(question)question.text=GameText.T("menu.quit.question","Вы точно хотите выйти?");
        if(noLabel)noLabel.text=GameText.T("ui.no","Нет");
        if(yesLabel)yesLabel.text=GameText.T("ui.yes","Да");
    }
    public void ConfirmExit() {
        // Confirming only works while the modal is visible.
        if(!IsOpen)return;
        // Явное сохранение прогресса перед завершением.
        GameSaveStore.Save();
        Application.Quit();
    }
}
}

/*
 * Merges on-screen buttons, keyboard and gamepad into a horizontal axis, a jump-held flag and a
 * one-shot jump request that movement code reads through ConsumeJump. The early execution order
 * makes these values current before default-order scripts update in the same frame. Menu keys are
 * routed to the session first, and whenever the session disallows play all input, including held
 * on-screen pointers, is dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MissionMoon
{
    [DefaultExecutionOrder(-150)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true,"Kolobok","Kolobok.Runtime","PrototypeInput")]
    public sealed class PlayerInputController:MonoBehaviour
    {
        public GameSession session;
        public float Axis{get;private set;}
        public float VerticalAxis{get;private set;}
        public bool JumpHeld{get;private set;}
        public bool FastFall=>false;
        readonly HashSet<int> left=new HashSet<int>();
        readonly HashSet<int> right=new HashSet<int>();
        readonly HashSet<int> jumpPointers=new HashSet<int>();
        bool jump;

        void Update()
        {
            // Меню доступны в любом состоянии и намеренно обрабатываются раньше проверки CanPlay.
            var keyboard=Keyboard.current;
            if(session&&keyboard!=null&&!session.SettingsOpen)
            {
                if(keyboard.escapeKey.wasPressedThisFrame)
                {
                    // Первый Escape закрывает карту или помощь; следующий открывает настройки.
                    if(session.MapOpen)session.CloseMap();
                    else if(session.HelpOpen)session.CloseHelp();
                    else if(session.MenuConfirmation)session.CancelMenu();
                    else{var settings=session.hud?session.hud.GetComponent<GameSettingsPanel>():null;if(settings)settings.Show();}
                }
                if(keyboard.hKey.wasPressedThisFrame)session.ToggleHelp();
                // M открывает и закрывает карту.
                if(keyboard.mKey.wasPressedThisFrame)session.ToggleMap();
            }
            // Clearing rather than just skipping means a touch held during a pause does not resume
            // steering afterwards.
            if(!session||!session.CanPlay){Clear();return;}

            // Each direction counts once no matter how many pointers hold it, and left plus right
            // cancel out.
            float axis=(right.Count>0?1:0)-(left.Count>0?1:0);
            JumpHeld=jumpPointers.Count>0;

            if(keyboard!=null)
            {
                axis+=(keyboard.dKey.isPressed?1:0)-(keyboard.aKey.isPressed?1:0);
                if(keyboard.spaceKey.wasPressedThisFrame)QueueJump();
                JumpHeld|=keyboard.spaceKey.isPressed;
            }

            var gamepad=Gamepad.current;
            if(gamepad!=null)
            {
                float stick=gamepad.leftStick.x.ReadValue();
                // Stick values within 0.2 of centre count as zero; sources add up, so D plus a 0.5
                // stick gives 1.5, clamped to 1 below.
                axis+=(Mathf.Abs(stick)>.2f?stick:0)+gamepad.dpad.x.ReadValue();
                if(gamepad.buttonSouth.wasPressedThisFrame)QueueJump();
                JumpHeld|=gamepad.buttonSouth.isPressed;
            }

            Axis=Mathf.Clamp(axis,-1,1);
            VerticalAxis=0;
        }

        public void Hold(int direction,int pointer,bool pressed)
        {
            if(direction==0)return;
            // Pointers are tracked by id, so two touches on one button release independently.
            var set=direction<0?left:right;
            if(pressed) set.Add(pointer);
            else set.Remove(pointer);
        }

        public void HoldJump(int pointer,bool pressed)
        {
            // Add returns false for a pointer already held, so a repeated press report does not
            // queue a second jump.
            if(pressed){if(jumpPointers.Add(pointer))QueueJump();}
            else jumpPointers.Remove(pointer);
            // Recomputed here so JumpHeld is correct before the next Update merges the sources
            // again.
            JumpHeld=jumpPointers.Count>0||(Keyboard.current!=null&&Keyboard.current.spaceKey.isPressed)||(Gamepad.current!=null&&Gamepad.current.buttonSouth.isPressed);
        }

        // Лунная физика горизонтальная; отдельная вертикальная кнопка не нужна.
        public void HoldDown(int pointer,bool pressed){}

        public void QueueJump()
        {
            // Requests made without a playable session or a hero model are dropped rather than
            // kept for later.
            if(session&&session.CanPlay&&session.hero&&session.hero.Model!=null)jump=true;
        }

        public bool ConsumeJump()
        {
            bool value=jump;jump=false;return value;
        }

        public void ClearActions(){jump=false;JumpHeld=false;jumpPointers.Clear();}

        public void Clear(){left.Clear();right.Clear();Axis=0;VerticalAxis=0;ClearActions();}
        void OnDisable(){Clear();}
    }
}

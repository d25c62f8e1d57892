/*
 * Holds the tunable numbers for hero motion, the run and gait visuals, jumping, camera and
 * contacts, and turns them into a FloorTuning. OnValidate keeps inspector values in order, while
 * ApplyTo clamps them again before use and derives the launch speed and allowed hold time from the
 * minimum and maximum jump heights. EvaluateRunLift and EvaluateMoonTempo sample the visual curves
 * by run phase, wrapping any phase into one cycle, and leave physics untouched.
 */
using UnityEngine;
using MissionMoon.Core;

namespace MissionMoon
{
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true,"Kolobok","Kolobok.Runtime","MovementProfile")]
    public sealed class MovementProfile:ScriptableObject
    {
        [Range(0,1)] public float runPhaseOffset;
        [Range(.15f,.46f)] public float radius=.46f;
        [Range(.001f,.02f)] public float skin=.012f;
        [Min(.1f)] public float speed=5;
        [Min(.1f)] public float acceleration=28;
        [Min(.1f)] public float airAcceleration=6;
        [Min(.1f),Tooltip("Горизонтальная скорость в прыжке. Позволяет менять дальность независимо от высоты.")] public float airSpeed=4.6f;
        [Min(.1f),Tooltip("Отдельное торможение на земле при отпускании стрелок. Меньше — длиннее остановка.")] public float groundBraking=22;

        [Header("Лунный бег: только изображение")]
        public bool lunarRun=true;
        [Range(0,.3f)] public float runHopHeight=.14f;
        [Range(0,.15f)] public float runSquash=.035f;
        [Min(.05f)] public float runAnimationRate=.8f;
        [Range(.5f,1),Tooltip("Минимальная доля темпа Run при медленном движении. Не даёт первым кадрам растягиваться при коротких нажатиях. 0,75 — не медленнее 75% выбранного темпа бега.")] public float runMinimumTempo=.75f;
        [Range(.01f,.5f)] public float runBlendTime=.12f;
        [Tooltip("По X — фаза клипа Run от 0 до 1; по Y — доля высоты. Края кривой должны совпадать для плавного цикла.")]
        public AnimationCurve runHopCurve=new AnimationCurve(new Keyframe(0,0),new Keyframe(.083f,0),new Keyframe(.25f,1),new Keyframe(.42f,1),new Keyframe(.667f,0),new Keyframe(1,0));

        [Header("Лунная походка: фазы шага"),Tooltip("Визуальная походка: быстрый толчок, затяжная фаза полёта и мягкое касание. Физика остаётся прежней.")]
        public bool moonGait=true;
        [Range(.5f,1),Tooltip("Множитель темпа кадров в полётной фазе Run. Меньше — дольше полёт. Кадры не останавливаются.")] public float moonAirTempo=.72f;
        [Range(1,2),Tooltip("Множитель темпа кадров при отталкивании и касании земли.")] public float moonContactTempo=1.35f;
        [Tooltip("Плавная дуга рисунка по фазе Run: X — цикл 0–1; Y — доля высоты. Форма согласована с исходными кадрами Run.")]
        public AnimationCurve moonStrideArc=new AnimationCurve(new Keyframe(0,0,0,0),new Keyframe(.12f,0,0,0),new Keyframe(.30f,.75f,3,3),new Keyframe(.43f,1,0,0),new Keyframe(.60f,.55f,-3.5f,-3.5f),new Keyframe(.78f,0,0,0),new Keyframe(1,0,0,0));

        [Header("Прыжок: высота и плавность"),Min(.1f)] public float gravity=2.5f;
        [Header("Прыжок: высота и плавность"),Min(.1f)] public float terminalSpeed=4.5f;
        [Range(.02f,.5f),Tooltip("Время мягкого разгона начального толчка. Высота короткого прыжка сохраняется.")] public float jumpStartTime=.18f;
        [Range(0,.2f)] public float coyoteTime=.1f;
        [Range(.01f,.2f)] public float jumpBuffer=.12f;
        [Header("Высота прыжка от удержания"),Min(.1f)] public float minimumJumpHeight=.8f;
        [Header("Высота прыжка от удержания"),Min(.1f)] public float maximumJumpHeight=60f;
        [Min(.1f),Tooltip("Предел скорости подъёма при удержании. Долгое удержание не ускоряет зайца сверх этого значения.")] public float riseSpeed=3.5f;
        [Min(.1f),Tooltip("Скорость разгона к пределу подъёма, тайлов/с². Меньше — мягче разгон.")] public float riseAcceleration=6;
        [Min(0),Tooltip("Дополнительное торможение подъёма после отпускания пробела, тайлов/с². Не меняет медленное лунное падение и высоту короткого прыжка."),InspectorName("Торможение после отпускания пробела")] public float releaseBraking=20;

        [Header("Инерция в воздухе")]
        [Min(.1f)] public float airBraking=3;
        [Min(1)] public float fastFallMultiplier=2.2f;
        [Min(.1f)] public float fastFallTerminalSpeed=8;

        [Header("Экранное управление"),Tooltip("Показывать мобильные кнопки при проверке в Unity Editor. В обычной сборке для ПК кнопки скрыты.")]
        public bool previewMobileControls=true;

        [Header("Плавность движения"),Range(0,.5f),Tooltip("Сглаживание стрелок, в секундах. 0 — прямой ввод; больше — мягче смена направления.")]
        public float inputSmoothTime=.08f;
        [Range(0,1.5f),Tooltip("Время мягкого набора притяжения после вершины прыжка. 0 — без перехода.")] public float fallEaseTime=.35f;
        [Range(.1f,1),Tooltip("Доля притяжения в начале снижения, до выхода на обычное падение.")]public float apexGravityMultiplier=.40f;
        [Range(0,1.5f),Tooltip("Время включения и отпускания усиленного снижения по стрелке вниз.")] public float fastFallBlendTime=.35f;
        [Min(.1f),Tooltip("Как плавно уменьшается скорость после отпускания вниз, тайлов/с².")] public float fallRecoveryAcceleration=4;

        [Header("Камера и внешний вид")]
        [Min(.01f),Tooltip("Задержка слежения камеры в секундах: больше — плавнее, но сильнее отставание.")] public float cameraSmoothTime=.28f;
        [Min(.05f),Tooltip("Скорость воспроизведения воздушных анимаций. 1 — исходная.")] public float airAnimationSpeed=.85f;
        [Min(.05f)] public float groundAnimationSpeed=1;
        [Range(0,15),Tooltip("Амплитуда покачивания в воздухе в градусах. 0 — без покачивания.")] public float airTiltDegrees=4;
        [Min(0),Tooltip("Частота покачивания в циклах за секунду.")] public float airTiltFrequency=.2865f;
        [Range(.01f,1),Tooltip("Сглаживание наклона и выравнивания после посадки, в секундах.")] public float visualTiltSmoothTime=.15f;

        [Header("Контакты"),Tooltip("Плоская опора для квадратных тайлов. Не превращает падение в боковое скольжение на углу.")]
        public bool flatFeet=true;
        [Range(0,.2f),Tooltip("Дополнительный отступ от вертикальных стен для плоской опоры на квадратных тайлах. Не меняет высоту коллайдера и размер рисунка. Увеличивает ширину тела: слишком узкий проход может стать непроходимым. Меняйте до запуска уровня.")]
        public float sideWallPadding=.08f;
        /// <summary>
        /// Keeps radius and skin inside their slider ranges and lifts maximumJumpHeight to at least
        /// minimumJumpHeight, so ApplyTo never sees a ceiling below the floor.
        /// </summary>
        void OnValidate(){radius=Mathf.Clamp(radius,.15f,.46f);skin=Mathf.Clamp(skin,.001f,.02f);minimumJumpHeight=Mathf.Max(.1f,minimumJumpHeight);maximumJumpHeight=Mathf.Max(minimumJumpHeight,maximumJumpHeight);}
        public float EvaluateRunLift(float phase)
        {
            // The stride arc replaces the hop curve only when moon gait is on and the arc has at
            // least two keys; otherwise the hop curve is used, and a missing curve gives zero
            // lift.
            var c=moonGait&&moonStrideArc!=null&&moonStrideArc.length>1?moonStrideArc:runHopCurve;
            // Phase is wrapped so 1.43 samples 0.43, where the default stride arc peaks at 1; the
            // clamp keeps steep tangents between keys from pushing the lift outside 0–1.
            return c==null?0:Mathf.Clamp01(c.Evaluate(Mathf.Repeat(phase,1)));
        }
        public float EvaluateMoonTempo(float phase)
        {
            phase=Mathf.Repeat(phase,1);
            // flight ramps smoothly from 0 at phase 0.12 to 1 at 0.25, and restored falls from 1
            // at 0.6 to 0 at 0.78, so their product is 1 through the mid-air span and 0 near
            // contact.
            var flight=Mathf.SmoothStep(0,1,Mathf.InverseLerp(.12f,.25f,phase));
            var restored=1-Mathf.SmoothStep(0,1,Mathf.InverseLerp(.6f,.78f,phase));
            // Blends from contact tempo to air tempo by that product, each clamped to its slider
            // range; with defaults phase 0.05 gives 1.35, phase 0.4 gives 0.72, and phase 0.69
            // (restored 0.5) gives about 1.04.
            return Mathf.Lerp(Mathf.Clamp(moonContactTempo,1,2),Mathf.Clamp(moonAirTempo,.5f,1),flight*restored);
        }
        public FloorTuning MakeTuning()
        {
            var result=new FloorTuning();
            ApplyTo(result);
            return result;
        }
        public void ApplyTo(FloorTuning tuning)
        {
            // Inputs are clamped again here because Range and Min only limit inspector editing, so
            // values set from scripts or stored outside those limits still give a defined
            // derivation.
            float initialGravity=Mathf.Max(.1f,gravity),startTime=Mathf.Clamp(jumpStartTime,.02f,.5f);
            float minimumHeight=Mathf.Max(.1f,minimumJumpHeight),maximumHeight=Mathf.Max(minimumHeight,maximumJumpHeight);
            // Launch speed v solves v² + g·t·v − 2·g·h = 0, so the soft start covering v·t/2 plus
            // the ballistic rise v²/(2g) equals the minimum height; defaults g 2.5, t 0.18, h 0.8
            // give v ≈ 1.79 (0.16 + 0.64).
            float jumpSpeed=(Mathf.Sqrt(initialGravity*initialGravity*startTime*startTime+8*initialGravity*minimumHeight)-initialGravity*startTime)*.5f;
            // Holding climbs from the launch speed to the rise cap at climbAcceleration; a cap
            // below the launch speed is raised to it, making the climb phase zero-length.
            float cappedSpeed=Mathf.Max(jumpSpeed,riseSpeed),climbAcceleration=Mathf.Max(.1f,riseAcceleration);
            float accelerationTime=(cappedSpeed-jumpSpeed)/climbAcceleration;
            // Height reached if the hold ends exactly when the cap is hit: soft start, linear
            // climb from v to the cap, then free rise; defaults give 0.16 + 0.75 + 2.45 ≈ 3.37.
            float maximumWithoutCap=jumpSpeed*startTime*.5f+(jumpSpeed+cappedSpeed)*accelerationTime*.5f+cappedSpeed*cappedSpeed/(2*initialGravity);
            float holdTime;
            // A ceiling above that needs extra time at the capped speed; with the default 60 the
            // hold time is 0.18 + 0.29 + (60 − 3.37)/3.5 ≈ 16.6 seconds.
            if(maximumHeight>=maximumWithoutCap)
                holdTime=startTime+accelerationTime+(maximumHeight-maximumWithoutCap)/cappedSpeed;
            else
            {
                // Otherwise the hold ends mid-climb: holding τ longer adds (a/2 + a²/2g)·τ² + v(1
                // + a/g)·τ above the minimum height, and the positive root of that quadratic set
                // equal to the height gap is taken; a maximum of 2 gives τ ≈ 0.16 and a hold of
                // about 0.34 s.
                float divisor=.5f*climbAcceleration+climbAcceleration*climbAcceleration/(2*initialGravity);
                float speedScale=jumpSpeed*(1+climbAcceleration/initialGravity);
                float deficit=minimumHeight-maximumHeight;
                // Equal heights make the deficit zero and τ zero, so holdTime collapses to the
                // soft-start time; both Max calls keep rounding from yielding a negative or NaN
                // time.
                holdTime=startTime+Mathf.Max(0,(-speedScale+Mathf.Sqrt(Mathf.Max(0,speedScale*speedScale-4*divisor*deficit)))/(2*divisor));
            }

            tuning.Radius=radius;tuning.Skin=skin;tuning.Speed=speed;tuning.AirSpeed=airSpeed;tuning.Acceleration=acceleration;tuning.GroundBraking=groundBraking;
            tuning.AirAcceleration=airAcceleration;tuning.AirBraking=airBraking;tuning.JumpSpeed=jumpSpeed;tuning.Gravity=initialGravity;tuning.TerminalSpeed=terminalSpeed;tuning.JumpStartTime=startTime;tuning.CoyoteTime=coyoteTime;tuning.JumpBuffer=jumpBuffer;
            // These modes are fixed regardless of the asset: no extra air jumps, no floating
            // flight, and a variable-height capped ascent whose length comes from holdTime rather
            // than from added hold acceleration.
            tuning.PreserveJumpHeight=false;tuning.ExtraAirJumps=0;tuning.FloatingFlight=false;
            tuning.VariableJump=true;tuning.JumpHoldTime=holdTime;tuning.JumpHoldAcceleration=0;tuning.ReleaseBraking=Mathf.Max(0,releaseBraking);
            tuning.MinimumJumpHeight=minimumHeight;tuning.CappedAscent=true;tuning.RiseSpeed=cappedSpeed;tuning.RiseAcceleration=climbAcceleration;
            tuning.FastFallMultiplier=fastFallMultiplier;tuning.FastFallTerminalSpeed=fastFallTerminalSpeed;tuning.FlatFeet=flatFeet;
            tuning.SideWallPadding=Mathf.Clamp(sideWallPadding,0,.2f);tuning.InputSmoothTime=inputSmoothTime;tuning.FallEaseTime=fallEaseTime;tuning.ApexGravityMultiplier=apexGravityMultiplier;
            tuning.FastFallBlendTime=fastFallBlendTime;tuning.FallRecoveryAcceleration=fallRecoveryAcceleration;
        }
    }
}

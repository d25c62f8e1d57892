/*
 * A trigger pickup with a persistent id that drifts gently around its placed local position and
 * tilts a few degrees, but only while the GameSession found at Start allows play; disabling snaps
 * it back to the anchor.
 */
using UnityEngine;

namespace MissionMoon
{
    [RequireComponent(typeof(CircleCollider2D))]
    public sealed class Pickup:MonoBehaviour
    {
        public string id;
        public PickupKind kind;
        public PartVariant element;
        [Header("Лёгкий дрейф около точки размещения"),Range(0,.2f)]
        public float driftRadius=.08f;
        [Min(0)] public float driftSpeed=.65f;
        Vector3 anchor;
        Quaternion anchorRotation;
        float driftTime;
        float phase;
        GameSession owner;
        void Start()
        {
            anchor=transform.localPosition;
            anchorRotation=transform.localRotation;
            // A position-derived phase keeps neighbouring pickups out of step; an anchor at (1, 2)
            // gets |1.37 + 4.22| = 5.59.
            phase=Mathf.Abs(anchor.x*1.37f+anchor.y*2.11f);
            owner=FindAnyObjectByType<GameSession>();
        }
        void OnEnable(){driftTime=0;}
        void Update()
        {
            if(!owner||!owner.CanPlay)return;
            driftTime+=Time.deltaTime*driftSpeed;
            // Subtracting sin(phase) makes the offset zero when driftTime is zero, so motion
            // starts from the anchor; each axis strays at most driftRadius.
            var offset=new Vector3(Mathf.Sin(driftTime+phase)-Mathf.Sin(phase),Mathf.Sin(driftTime*.8f+phase)-Mathf.Sin(phase),0)*(.5f*driftRadius);
            transform.localPosition=anchor+offset;
            transform.localRotation=anchorRotation*Quaternion.Euler(0,0,Mathf.Sin(driftTime)*5);
        }
        void OnDisable(){transform.localPosition=anchor;transform.localRotation=anchorRotation;}
        void Reset(){id=System.Guid.NewGuid().ToString("N"); GetComponent<CircleCollider2D>().isTrigger=true;}
        void OnValidate(){ if(string.IsNullOrEmpty(id))id=System.Guid.NewGuid().ToString("N"); }
    }
}

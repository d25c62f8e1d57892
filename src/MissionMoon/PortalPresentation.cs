/*
 * PortalField puts a given mesh and material on its own renderer and keeps it hidden until SetOpen
 * shows it, while CreateMesh builds an arch-shaped fan for it. PortalPresentation polls the
 * session every frame and treats the portal as open once the collected part count reaches the
 * required count, toggling the energy sprite and the field together and pulsing the sprite's
 * alpha.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MissionMoon
{
    public sealed class PortalField:MonoBehaviour
    {
        public Material material;
        public int sortingOrder=2;
        public Mesh geometry;
        MeshRenderer surface;
        public void SetOpen(bool open){if(surface)surface.enabled=open;}

        void OnEnable()
        {
            var filter=GetComponent<MeshFilter>();
            surface=GetComponent<MeshRenderer>();
            if(filter) filter.sharedMesh=geometry;
            if(surface)
            {
                surface.sharedMaterial=material;
                surface.sortingOrder=sortingOrder;
                surface.enabled=false;
            }
        }

        public static Mesh CreateMesh()
        {
            const float vertical=.59f,top=.02f;
            // Vertex 0 is the fan centre; then come the bottom-right corner, 49 arc points from
            // right to left around (0, 0.40), and the bottom-left corner, 52 vertices in all.
            var vertices=new List<Vector3>{new Vector3(0,top)};
            var colors=new List<Color>{new Color(.22f,.48f,.82f,.65f)};
            vertices.Add(new Vector3(.59f,-.72f));colors.Add(new Color(.30f,.56f,.88f,.48f));
            for(int i=0;i<=48;i++)
            {
                float angle=i*Mathf.PI/48;
                vertices.Add(new Vector3(Mathf.Cos(angle)*.59f,.40f+Mathf.Sin(angle)*vertical));
                colors.Add(new Color(.33f,.59f,.94f,.55f));
            }
            vertices.Add(new Vector3(-.59f,-.72f));colors.Add(new Color(.30f,.56f,.88f,.48f));
            var triangles=new List<int>();
            for(int i=1;i<vertices.Count;i++)
            {
                triangles.Add(0);
                triangles.Add(i);
                // The last triangle wraps back to vertex 1, closing the outline with 51 triangles.
                triangles.Add(i==vertices.Count-1?1:i+1);
            }
            var mesh=new Mesh{name="Frontal portal field"};
            mesh.SetVertices(vertices);mesh.SetColors(colors);
            // All vertices share the UV (0.5, 0.5); only the vertex colours vary across the
            // surface.
            mesh.SetUVs(0,vertices.ConvertAll(_ => new Vector2(.5f,.5f)));
            mesh.SetTriangles(triangles,0);mesh.RecalculateBounds();
            return mesh;
        }
    }

    public sealed class PortalPresentation:MonoBehaviour
    {
        public SpriteRenderer energy;
        public PortalField field;
        GameSession session;

        void Start(){session=FindAnyObjectByType<GameSession>();}

        void Update()
        {
            if(!energy)return;
            bool open=session&&session.State!=null&&session.State.PartCount>=session.State.RequiredCount;
            energy.enabled=open;
            if(field)field.SetOpen(open);
            // Alpha oscillates between 0.145 and 0.175.
            if(open)energy.color=new Color(1,1,1,.16f+.015f*Mathf.Sin(Time.time*1.7f));
        }
    }
}

/*
 * Attaches an avatar part under this object, optionally inside the child found at info.path. It
 * reuses an existing child with the part's name, or creates one from the info's prefab or as an
 * empty object. It then rebinds any skinned mesh to bones looked up under boneRoot by path.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarSystem : MonoBehaviour {
    public Transform boneRoot;

    public GameObject Add(AvatarInfo info) {
        if ( boneRoot == null || info == null ) { return null; }

        string layerName = info.name;
        Transform self = transform;
        // An empty path puts the part directly under this object; a path that matches nothing
        // leaves folder null.
        Transform folder = string.IsNullOrEmpty( info.path ) ? self : self.FindChild( info.path );
        Transform trs = folder == null ? null : folder.FindChild( layerName );
        GameObject go = trs == null ? null : trs.gameObject;

        if ( go == null ) {
            go = info.gameObject == null ? new GameObject() : GameObject.Instantiate( info.gameObject );
            go.name = layerName;
            trs = go.transform;
            trs.SetParent( folder == null ? self : folder, false );
        }

        if ( info.bonePaths != null && info.bonePaths.Length > 0 ) {
            SkinnedMeshRenderer smr = go.GetComponent<SkinnedMeshRenderer>();

            if ( smr != null ) {
                List<Transform> bones = null;

                if ( info.bonePaths != null ) {
                    Transform altBone;

                    foreach ( var name in info.bonePaths ) {
                        altBone = boneRoot.FindChild( name );

                        if ( altBone == null ) {
                            Debug.LogWarning( "The bone: " + name + " is missing." );
                        }

                        if ( bones == null ) { bones = new List<Transform>(); }

                        // A missing bone still takes its slot as null, so each entry keeps the
                        // same index as its path.
                        bones.Add( altBone );
                    }
                }

                smr.bones = bones.ToArray();
            }
        }

        return go;
    }
}

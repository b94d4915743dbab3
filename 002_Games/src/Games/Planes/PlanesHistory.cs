/*
 * Snapshot of one plane's movement state at the start of a drawing segment, plus the trail pieces
 * made during it, which undo destroys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Games.Planes {
    public struct PlanesHistory {
        public int planeId;
        public Vector3 objPos;
        public Vector3 promisedColPos;
        public Vector3 prevFrameObjPos;
        public float distFromPromisedColPos;
        public Quaternion rotation;
        /// <summary>
        /// Holds a list reference, so it sees pieces added to the plane's live list after this
        /// struct is built.
        /// </summary>
        public List<GameObject> objsToDestroy;

        public PlanesHistory(
            int planeId,
            Vector3 objPos,
            Vector3 promisedColPos,
            Vector3 prevFrameObjPos,
            float distFromPromisedColPos,
            Quaternion rotation,
            List<GameObject> objsToDestroy
        ) {
            this.planeId = planeId;
            this.objPos = objPos;
            this.promisedColPos = promisedColPos;
            this.prevFrameObjPos = prevFrameObjPos;
            this.distFromPromisedColPos = distFromPromisedColPos;
            this.rotation = rotation;
            this.objsToDestroy = objsToDestroy;
        }
    }
}

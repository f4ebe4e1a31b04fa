/*
 * Shows each map area in its locked or unlocked form according to a PuzzleMap and plays the
 * unlocking of every area tied to a given puzzle id. Init sets both state objects of each area and
 * can reset their unlock animations. Unlock reports through hasAreasToUnlock whether any area
 * matches, then a coroutine handles the matching areas one at a time and finally calls onDone.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using Assets.Game.Scripts.Visual.UI;
    using Assets.Utilities.Types.Extensions;
    using UnityEngine;


    public class PuzzleMapModel : MonoBehaviour
    {
        [Serializable]
        private struct Area
        {
            /// <summary>
            /// Hidden in the inspector but still serialized, as a public field of a serializable
            /// struct.
            /// </summary>
            [HideInInspector]
            public long LockedById;
            public GameObject LockedState;
            public GameObject UnlockedState;
        }


        public void Init( PuzzleMap puzzleMap, Boolean resetUnlockAnimation = false )
        {
            for ( int i = 0; i < _areas.Length; i++ )
            {
                var locked = puzzleMap.IsLocked( _areas[i].LockedById );

                _areas[i].LockedState.gameObject.SetActiveSafe( locked );
                _areas[i].UnlockedState.gameObject.SetActiveSafe( !locked );

                if ( resetUnlockAnimation )
                {
                    // Only an AreaUnlockAnimation on the locked-state object is reset.
                    var animation = _areas[i].LockedState.gameObject.GetComponent<AreaUnlockAnimation>();
                    if ( animation != null )
                    {
                        animation.ResetToInitialState();
                    }
                }
            }
        }


        public void Unlock( long puzzleId, Action<Boolean> hasAreasToUnlock, Action onDone )
        {
            Queue<int> idxs = null;

            for ( int i = 0; i < _areas.Length; i++ )
            {
                if ( _areas[i].LockedById == puzzleId )
                {
                    // The queue is created only on a match, so null means no area uses this id;
                    // several matches run in array order.
                    idxs ??= new Queue<int>();
                    idxs.Enqueue( i );
                }
            }

            if ( idxs == null )
            {
                // With no match both callbacks run synchronously, and neither may be null.
                hasAreasToUnlock( false );
                onDone();
                return;
            }

            hasAreasToUnlock( true );
            StartCoroutine( Unlock( idxs, onDone ) );
        }


        private IEnumerator Unlock( Queue<int> queue, Action onDone )
        {
            // Timing example: two matching areas take 0.5 s, the first animation, 0.2 s, the
            // second animation and 0.2 s more before onDone.
            yield return new WaitForSeconds( 0.5f );

            while ( queue.Count > 0 )
            {
                int areaIdx = queue.Dequeue();
                GameObject lockedState = _areas[areaIdx].LockedState.gameObject;

                var animation = lockedState.GetComponent<AreaUnlockAnimation>();
                if ( animation != null )
                {
                    // The unlocked state is shown when the first callback fires and the locked
                    // state is hidden when the second fires, both while the animation runs.
                    yield return animation.Play( OnPadlockFlippedOnTheirBackAction, OnDestroyAreaAction );
                }
                else
                {
                    lockedState.SetActive( false );
                    _areas[areaIdx].UnlockedState.gameObject.SetActive( true );
                }


                yield return new WaitForSeconds( 0.2f );


                // Declared inside the loop, these capture this iteration's areaIdx and
                // lockedState, so each area's callbacks act on that area.
                void OnPadlockFlippedOnTheirBackAction()
                {
                    _areas[areaIdx].UnlockedState.gameObject.SetActive( true );
                }


                void OnDestroyAreaAction()
                {
                    lockedState.SetActive( false );
                }
            }

            onDone();
        }


        [SerializeField]
        private Area[] _areas;
    }
}

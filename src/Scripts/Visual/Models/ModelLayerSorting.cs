/*
 * Sets a sprite's sort depth from its parent cell entity's cell, minus a fixed offset, and adjusts
 * it while the sprite moves. OnEnable applies the resting depth and subscribes to the beat
 * manager's tile progress, whose handler only marks that a reset is due. LateUpdate then subtracts
 * one more from the depth while movement is mostly vertical and restores the resting value on the
 * first still frame. With a reference renderer set, LateUpdate instead copies that renderer's
 * sortingOrder plus the offset each frame.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using UnityEngine;
    using Assets.Game.Scripts.PuzzleSystem;
    using Assets.Utilities.Types.Extensions;
    using Assets.Game.Scripts.GameLogic;


    [RequireComponent( typeof(SpriteRenderer) )]
    public class ModelLayerSorting : MonoBehaviour
    {
        [SerializeField]
        private DecoGrassTileSetup _setup;

        [SerializeField]
        private SpriteRenderer _sortingOrderRef;

        [SerializeField]
        private int _sortingOrderOffset;


        private ICellEntity _cellEntity;

        private SpriteRenderer _spriteRenderer;

        private Vector3 _lastPosition;
        private int _moveState;

        private bool _initialized;


        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _cellEntity = GetComponentInParent<ICellEntity>();
        }


        private void OnDisable()
        {
            // The handler is removed only when OnEnable added it, even if the cell has become unset
            // since.
            if ( !_initialized )
            {
                return;
            }

            _initialized = false;

            GameplayFrame gameplayFrame = GameplayFrame.Instance;
            if ( gameplayFrame == null )
            {
                return;
            }

            gameplayFrame.BeatBasedActionManager.PuzzleTilesUpdateProgress -= BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
        }


        private void OnEnable()
        {
            if ( _setup == null || _cellEntity?.Cell == null )
            {
                return;
            }

            GameplayFrame gameplayFrame = GameplayFrame.Instance;
            if ( gameplayFrame == null )
            {
                return;
            }

            // Example: a cell z offset of 5 and a _sortingOrderOffset of 20 give 5 - 0.2 - 0.8 =
            // 4.
            float zBalancer = _cellEntity.Cell.ToZOffset() - _sortingOrderOffset * ( 1f / 100f ) - ( 80f / 100f );
            _spriteRenderer.SortWithOffset( zBalancer );

            gameplayFrame.BeatBasedActionManager.PuzzleTilesUpdateProgress += BeatBasedActionManagerOnPuzzleTilesUpdateProgress;

            _initialized = true;
        }


        private void BeatBasedActionManagerOnPuzzleTilesUpdateProgress( float progress )
        {
            // LateUpdate treats 1 and 2 alike: any nonzero state makes the next still frame
            // restore the resting depth.
            _moveState = progress < 0.85f ? 1 : 2;
        }


        private void LateUpdate()
        {
            // Without a successful OnEnable neither mode runs, the reference-renderer mode
            // included.
            if ( !_initialized )
            {
                return;
            }

            if ( _sortingOrderRef == null )
            {
                Vector3 currentPosition = transform.position;

                if ( _lastPosition != currentPosition )
                {
                    if ( _moveState == 0 )
                    {
                        _moveState = 1;
                    }

                    Vector3 positionDif = currentPosition - _lastPosition;
                    // Example: a step of (0.1, 0.3) is mostly vertical and subtracts 1 more; (0.3,
                    // 0.1) subtracts nothing.
                    float shift = Mathf.Abs( positionDif.y ) > Mathf.Abs( positionDif.x ) ? 1f : 0f;

                    float zBalancer = _cellEntity.Cell.ToZOffset() - _sortingOrderOffset * ( 1f / 100f ) - ( 80f / 100f ) - shift;
                    _spriteRenderer.SortWithOffset( zBalancer );
                }
                else if ( _moveState > 0 )
                {
                    float zBalancer = _cellEntity.Cell.ToZOffset() - _sortingOrderOffset * ( 1f / 100f ) - ( 80f / 100f );
                    _spriteRenderer.SortWithOffset( zBalancer );

                    // Zero makes the restore happen once per stop rather than on every still
                    // frame.
                    _moveState = 0;
                }

                // _lastPosition starts at the zero vector, so the first frame at any other
                // position counts as movement.
                _lastPosition = currentPosition;
            }
            else
            {
                _spriteRenderer.sortingOrder = _sortingOrderRef.sortingOrder + _sortingOrderOffset;
            }
        }
    }
}

/*
 * Applies the same movement-aware sort depth as ModelLayerSorting to every SpriteRenderer under
 * this object, each renderer using the sortingOrder it was authored with as its own offset.
 * OnEnable sorts all renderers at rest and subscribes to the beat manager's tile progress, whose
 * handler marks a reset as due. LateUpdate shifts all renderers by one during mostly vertical
 * movement and restores them on the first still frame.
 */
namespace Assets.Game.Scripts.Visual.Models
{
    using UnityEngine;
    using Assets.Game.Scripts.PuzzleSystem;
    using Assets.Utilities.Types.Extensions;
    using Assets.Game.Scripts.GameLogic;


    public class MultipleModelLayerSorting : MonoBehaviour
    {
        [SerializeField]
        private DecoGrassTileSetup _setup;

        private ICellEntity _cellEntity;

        private SpriteRenderer[] _spriteRenderer;
        private int[] _sortingOrderOffsets;

        private Vector3 _lastPosition;
        private int _moveState;


        private void Awake()
        {
            // true also collects inactive children, and the search includes a renderer on this
            // object itself.
            _spriteRenderer = GetComponentsInChildren<SpriteRenderer>( true );

            _sortingOrderOffsets = new int[_spriteRenderer.Length];
            for ( int i = 0; i < _spriteRenderer.Length; i++ )
            {
                // Read once, before any SortWithOffset call, so these are the authored orders.
                _sortingOrderOffsets[i] = _spriteRenderer[i].sortingOrder;
            }

            _cellEntity = GetComponentInParent<ICellEntity>();
        }


        private void OnDisable()
        {
            // The cell is not checked: it can become unset after OnEnable added the handler, and
            // removing a handler that was never added does nothing.
            if ( _setup == null || _cellEntity == null )
            {
                return;
            }

            GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress -= BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
        }


        private void OnEnable()
        {
            if ( _setup == null || _cellEntity?.Cell == null )
            {
                return;
            }

            for ( int i = 0; i < _spriteRenderer.Length; i++ )
            {
                // Example: a cell z offset of 5 and an authored order of 3 give 5 - 0.03 - 0.8 =
                // 4.17.
                float zBalancer = _cellEntity.Cell.ToZOffset() - _sortingOrderOffsets[i] * ( 1f / 100f ) - ( 80f / 100f );
                _spriteRenderer[i].SortWithOffset( zBalancer );
            }

            GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress += BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
        }


        private void BeatBasedActionManagerOnPuzzleTilesUpdateProgress( float progress )
        {
            _moveState = progress < 0.85f ? 1 : 2;
        }


        private void LateUpdate()
        {
            // There is no initialized flag here; the conditions are checked every frame, so
            // sorting starts as soon as a cell is set, even without a new OnEnable.
            if ( _setup == null || _cellEntity?.Cell == null )
            {
                return;
            }

            Vector3 currentPosition = transform.position;

            if ( _lastPosition != currentPosition )
            {
                if ( _moveState == 0 )
                {
                    _moveState = 1;
                }

                Vector3 positionDif = currentPosition - _lastPosition;
                // Mostly vertical movement subtracts 1 more for every renderer.
                float shift = Mathf.Abs( positionDif.y ) > Mathf.Abs( positionDif.x ) ? 1f : 0f;

                for ( int i = 0; i < _spriteRenderer.Length; i++ )
                {
                    float zBalancer = _cellEntity.Cell.ToZOffset() - _sortingOrderOffsets[i] * ( 1f / 100f ) - ( 80f / 100f ) - shift;
                    _spriteRenderer[i].SortWithOffset( zBalancer );
                }
            }
            else if ( _moveState > 0 )
            {
                for ( int i = 0; i < _spriteRenderer.Length; i++ )
                {
                    float zBalancer = _cellEntity.Cell.ToZOffset() - _sortingOrderOffsets[i] * ( 1f / 100f ) - ( 80f / 100f );
                    _spriteRenderer[i].SortWithOffset( zBalancer );
                }

                // Reset to zero so the restore runs once after each stop.
                _moveState = 0;
            }

            // Starts at the zero vector, so the first frame away from the origin counts as
            // movement.
            _lastPosition = currentPosition;
        }
    }
}

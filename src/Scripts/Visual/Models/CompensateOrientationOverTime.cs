namespace Assets.Game.Scripts.Visual.Models
{
    using UnityEngine;


    /// <summary>
    /// While Simulate is on, turns its object back upright over time, against its parents'
    /// rotation.
    /// </summary>
    public class CompensateOrientationOverTime : MonoBehaviour
    {
        public bool Simulate { get; set; }


        private void LateUpdate()
        {
            if ( !Simulate )
            {
                return;
            }

            transform.rotation = Quaternion.Lerp( transform.rotation, Quaternion.identity, _speed * Time.deltaTime );
        }


        [SerializeField]
        private float _speed = 5f;
    }
}

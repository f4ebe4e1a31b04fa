/*
 * Demo popup that takes over input while it is shown. OnEnable disables gameplay input, registers
 * the popup as a critical instance, swaps the custom cursor for the system one, and shows the
 * Steam view when Steam started successfully or the default view otherwise. Close reverses each of
 * these steps, switches to the map input scheme and then runs the callback given to Open.
 */
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Types.Extensions;
using System;
using UnityEngine;

namespace Assets.Game._DemoRelated.Scripts {
    public class DemoFinishedPopup : MonoBehaviour {
        [SerializeField] private CustomMouseCursor _customMouseCursor;

        [Header ("Default")]
        [SerializeField] private GameObject _getTheGameView;

        [Header ("Steam")]
        [SerializeField] private GameObject _getTheGameViewSteam;

        private Action _onClose;

        /// <summary>
        /// Activating the object runs OnEnable before _onClose is stored, so the callback is set
        /// only after the popup has taken over input.
        /// </summary>
        public void Open (Action onClose) {
            gameObject.SetActive (true);

            _onClose = onClose;
        }

        public void Close () {
            GameplayFrame.Instance.PlayerInput.InputScheme = PlayerInput.InputSchemes.Map;
            GameplayFrame.Instance.PlayerInput.InputEnabled = true;

            CriticalInstancesInActionCollection.Remove (this);

            _customMouseCursor?.gameObject.SetActiveSafe (true);

            Cursor.visible = false;

            gameObject.SetActiveSafe (false);

            // The callback runs last, after input, cursor and the active state are restored, so it
            // sees the popup already closed.
            _onClose?.Invoke ();
        }

        private void OnEnable () {
            GameplayFrame.Instance.PlayerInput.InputScheme = PlayerInput.InputSchemes.Undefined;
            GameplayFrame.Instance.PlayerInput.InputEnabled = false;

            CriticalInstancesInActionCollection.Add (this);

            _customMouseCursor?.gameObject.SetActiveSafe (false);

            Cursor.visible = true;

            // A Steam handler that is missing, or that has not reached Succeeded, falls back to
            // the default view.
            var steamHandler = SteamHandler.Instance;
            if (steamHandler != null && steamHandler.InitProgressState == SteamHandler.InitProgress.Succeeded) {
                _getTheGameViewSteam.SetActiveSafe (true);
                return;
            }

            _getTheGameView.SetActiveSafe (true);
        }
    }
}

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// The frame's input state: which scheme the player's input is read with, and whether it is
    /// read at all.
    /// </summary>
    public sealed class PlayerInput : GlobalBehaviour
    {
        public enum InputSchemes
        {
            Undefined,
            Map
        }

        public InputSchemes InputScheme { get; set; }
        public bool InputEnabled { get; set; } = true;

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            return frame.PlayerInput != null
                   && frame.PlayerInput != this;
        }
    }
}

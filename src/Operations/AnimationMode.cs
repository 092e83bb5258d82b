namespace GrapeCity.Installers.Ultimate.Operations
{
    internal enum AnimationMode
    {
        /// <summary>
        /// No animation.
        /// </summary>
        None,

        /// <summary>
        /// Slow animation.
        /// </summary>
        Slow,

        /// <summary>
        /// Medium animation.
        /// </summary>
        Medium,

        /// <summary>
        /// Fast animation.
        /// </summary>
        Fast
    }
}

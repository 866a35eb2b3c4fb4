namespace lanbevo
{
    /// <summary>
    /// A page of the welcome wizard. The wizard validates every page, then saves every page, when
    /// OK is pressed.
    /// </summary>
    public interface IBcWizPage
    {
        /// <summary>
        /// Throws when the page's answers are not valid; the wizard then shows that page.
        /// </summary>
        void Validate();

        /// <summary>
        /// Copies the page's answers into the settings; the caller saves them.
        /// </summary>
        void Save();

        /// <summary>
        /// Fills the page from the settings.
        /// </summary>
        void Reload();
    }
}

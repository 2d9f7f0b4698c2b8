/*
 * Handler signatures for ATEM, property-change and switcher events; SwitcherEventHandler passes
 * args as object, so handlers cast them.
 */
using BMDSwitcherAPI;

namespace ElvoVex
{
    public delegate void AtemEventHandler(object sender, AtemEventArgs e);

    /// <summary>
    /// Shares its name with System.ComponentModel.PropertyChangedEventHandler, so code importing
    /// both namespaces must qualify it.
    /// </summary>
    public delegate void PropertyChangedEventHandler(
        object
        sender,
        PropertyChangedEventArgs e
    );

    public delegate void SwitcherEventHandler(object sender, object args);
}

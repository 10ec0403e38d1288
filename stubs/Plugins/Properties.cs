// Lets the host (Player/) answer the stand-in dialogs.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Player")]

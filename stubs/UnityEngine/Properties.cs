// Lets the host (Player/) reach the stand-in's engine side.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Player")]

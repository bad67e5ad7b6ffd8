/*
 * Declares a contract for activities that accept an AlertDialog to register.
 */
namespace Conductor.Activities {
    using AndroidX.AppCompat.App;
    
    interface ITalvoraBrowsableActivity
    {
        void RegisterAlertDialog(AlertDialog alertDialog);
    }
}

// Starts the app's launcher activity on the stand-in Android device and passes it the typed commands.
Android.Emulator.Run(typeof(MelsaTra.Droid.MainActivity).Assembly, System.Console.In);

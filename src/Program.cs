namespace Argon
{
#if WINDOWS || XBOX
  static class Program
  {
	  static void Main(string[] args)
	  {
		  using (GameMain game = new GameMain(args))
		  {
			  game.Run();
		  }
	  }
  }
#endif
}

/*
 * Starts the program; constructing Service performs one complete polling pass.
 */
namespace RalraVo.PollService
{
    class MainClass
    {
        public static void Main()
        {
            var x = new Service();
        }
    }
}

/*
 * Runs the argument steps in order; the first bad one prints usage and exits 2.
 */
using Example;

Host.Start();
foreach (var step in args)
{
    if (Host.Run(step)) continue;
    Console.WriteLine("Неизвестный шаг: " + step);
    Console.WriteLine(Host.Usage);
    return 2;
}
return 0;

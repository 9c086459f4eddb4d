// The game's scripts (assembly "Assembly-CSharp"), which also play the host's part: they run the
// frames of the stand-in engine in stubs/.
using System;
using System.Collections;
using Mivador;
using UnityEngine;

IEnumerator Steps()
{
    for (int step = 1; step <= 2; step++)
    {
        Logging.Log("coroutine step {0}, waiting two frames", step);
        yield return new WaitForFrames(2);
    }
    Logging.Log("coroutine done");
}

CommandCenter.shared.RegisterCommand("start", param =>
{
    Logging.Log("command start runs");
    CoroutineUtil.shared.StartCoroutine(Steps());
}, CommandCenter.FireTypeEnum.FIREONCE);

Console.WriteLine("FireCommand(start): " + CommandCenter.shared.FireCommand("start"));
for (int frame = 1; frame <= 5; frame++)
{
    Console.WriteLine("frame " + frame);
    MonoBehaviour.RunFrame();
}
Console.WriteLine("FireCommand(start): " + CommandCenter.shared.FireCommand("start"));

[MRC]
public class Greeter : MonoBehaviour
{
    void Awake()
    {
        Logging.Log("Greeter attached to the hidden object");
    }
}

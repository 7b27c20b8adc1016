using UnityEngine;

// Base of the AI's units: the manager that numbers, logs and runs them
public class AIBase : MonoBehaviour
{
    public AIManager AIManager { get; set; }
}

// Replacement for the picture-in-picture scope library's controller, which the scripts only hold.
using UnityEngine;

public class PIPScopeController : MonoBehaviour { }

/*
 * Quits the game from the keyboard's Escape key or a controller button, and asks GameManager to
 * reinitialize controller lights when the joystick list changes. Each frame, Update first compares
 * the joystick names with the previous frame's snapshot, then checks Escape, then picks the quit
 * button from the first joystick's name: button 9 for PlayStation-style names, button 7 otherwise.
 * The object persists across scene loads, so the snapshot persists too. QuitGame resets the
 * controller light, when a GameManager exists, before calling Application.Quit.
 */
using UnityEngine;

public class EscapeManager : MonoBehaviour
{
/// <summary>
/// Starting empty means the first frame with any joystick connected counts as a change and triggers
/// light initialization.
/// </summary>
private string[] previousJoystickNames = new string[0];

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        CheckControllerReconnection();
        
        // Salir con Escape en el teclado
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            QuitGame();
        }
        
        // Detectar qué mando está conectado (verificando el primer mando)
        string[] joystickNames = Input.GetJoystickNames();
        bool isPlayStation = false;
        
        // Only the first joystick decides the layout; an empty first name leaves isPlayStation
        // false, so the button-7 path applies.
        if (joystickNames.Length > 0 && !string.IsNullOrEmpty(joystickNames[0]))
        {
            string controllerName = joystickNames[0].ToLower();
            isPlayStation = controllerName.Contains("dualshock") || 
                           controllerName.Contains("dualsense") ||
                           controllerName.Contains("ps4") ||
                           controllerName.Contains("ps5") ||
                           controllerName.Contains("wireless controller");
        }
        
        if (isPlayStation)
        {
            // Verificar que los ejes estén centrados antes de permitir salir
            float leftStickX = 0f, rightStickX = 0f;
            
            // If these axis names are not defined, GetAxis throws, and the catch treats both
            // sticks as centered so button 9 still quits.
            try
            {
                // Taking the larger of smoothed and raw magnitude blocks the quit if either
                // reading is off-center, e.g. raw 0.3 and smoothed 0.1 give 0.3, which is not
                // below 0.2.
                leftStickX = Mathf.Max(Mathf.Abs(Input.GetAxis("3rd axis")), 
                                       Mathf.Abs(Input.GetAxisRaw("3rd axis")));
                rightStickX = Mathf.Max(Mathf.Abs(Input.GetAxis("4th axis")), 
                                        Mathf.Abs(Input.GetAxisRaw("4th axis")));
            }
            catch
            {
                leftStickX = 0f;
                rightStickX = 0f;
            }
            
            // Botón 9 para salir en PlayStation (solo si los ejes están centrados)
            if (Input.GetKeyDown(KeyCode.JoystickButton9) && 
                leftStickX < 0.2f && rightStickX < 0.2f)
            {
                QuitGame();
            }
        }
        else
        {
            // Botón Start/Options en Xbox
            if (Input.GetKeyDown(KeyCode.JoystickButton7))
            {
                QuitGame();
            }
        }
    }

    private void CheckControllerReconnection()
    {
        string[] currentJoystickNames = Input.GetJoystickNames();
        
        // Check if the list of joysticks has changed (added or removed)
        bool listChanged = false;
        // A same-length list still counts as changed if any slot's name differs.
        if (currentJoystickNames.Length != previousJoystickNames.Length)
        {
            listChanged = true;
        }
        else
        {
            for (int i = 0; i < currentJoystickNames.Length; i++)
            {
                if (currentJoystickNames[i] != previousJoystickNames[i])
                {
                    listChanged = true;
                    break;
                }
            }
        }
        
        if (listChanged)
        {
            // Check if there is at least one valid controller (non-empty name)
            bool foundValidController = false;
            // A change that leaves only empty names does not reinitialize the lights.
            for (int i = 0; i < currentJoystickNames.Length; i++)
            {
                if (!string.IsNullOrEmpty(currentJoystickNames[i]))
                {
                    foundValidController = true;
                    break;
                }
            }
            
            if (foundValidController && GameManager.Instance != null)
            {
                Debug.Log("Controller reconnected. Reinitializing lights...");
                GameManager.Instance.InitializeControllerLight();
            }
        }
        
        // The snapshot is replaced every frame, so each change is acted on once.
        previousJoystickNames = currentJoystickNames;
    }

    private void QuitGame()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.ResetControllerLight();
        }
        Application.Quit();
    }
}

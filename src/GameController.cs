/*
 * Keeps Time.timeScale equal to the inspector-editable timeScale field, checked every FixedUpdate.
 * It hides the win canvas on start and saves before loading the next scene.
 */
using TMPro;
using UI;
using UnityEngine;

public class GameController : MonoBehaviour
{
    public float timeScale = 1f;
    public Canvas WinCanvas;
    [SerializeField]
    protected AudioSource continueSoundEffect;

    private void Awake()
    {
        timeScale = 1.0f;
        WinCanvas.enabled = false;
    }

    private void FixedUpdate()
    {
        if (timeScale.Equals(Time.timeScale))
        {
            return;
        }

        // Zero maps to 0.05, so setting the field to 0 slows time instead of stopping it.
        Time.timeScale = timeScale == 0 ? 0.05f : timeScale;
    }

    public void NextScene(string scene)
    {
        continueSoundEffect.Play();
        Persistance.Save();
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
    }
}

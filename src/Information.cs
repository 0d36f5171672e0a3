/*
 * Button handler that plays a click and loads the scene named Level 1.
 */
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Information : MonoBehaviour
{
    [SerializeField]
    private AudioSource clickSound;

    public void onLetsGoPressed()
    {
        clickSound.Play();
        SceneManager.LoadScene("Level 1");
    }
}

/*
 * Runs the wave game. On the master client it counts objects tagged "Enemy" every frame, and once
 * a spawned wave is gone it sets waveStartReady and arms a countdown. When the countdown ends, or
 * when a player touches the start trigger, AutoStartWave raises currentWave. The next WaveManager
 * pass then spawns that many enemies across the spawn points. OnPhotonSerializeView carries the
 * wave flags and the progress bar to the other clients. Every client plays the wave animation once
 * per wave, saves its highscore between waves, and shows game over when both the local and a
 * remote player are dead.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using TMPro;

public class GameSetupView : MonoBehaviourPun, IPunObservable
{
    private PhotonView PV;

    [SerializeField]
    public Path_Manager enemySpawnPoints;
    [SerializeField]
    public int currentEnemiesCount;
    /// <summary>
    /// Set at the end of SpawnWave and cleared by AutoStartWave; it gates both spawning and the
    /// cleared-wave check.
    /// </summary>
    [SerializeField]
    public bool hasSpawned;
    /// <summary>
    /// Overwritten in Start; it is the trigger a player walks into to start the next wave.
    /// </summary>
    [SerializeField]
    public GameObject bco;
    [SerializeField]
    GameObject enemyPrefab_1;
    [SerializeField]
    public string gamemode = "";
    [SerializeField]
    private bool autoStartWaves = false;

    [SerializeField]
    private int spawnpointBuffer = -1;

    [Space(10f)]

    [Header("___________________________________________________________________________________________________\n")]
    [Header("Synced Vars\n")]
    [Header("¯¯¯¯¯\n")]

    [SerializeField]
    public bool waveStartReady;
    /// <summary>
    /// Wave n spawns n enemies.
    /// </summary>
    [SerializeField]
    public int currentWave = 0;

    [Space(10f)]

    [Header("___________________________________________________________________________________________________\n")]
    [Header("Wave Animation\n")]
    [Header("¯¯¯¯¯\n")]

    private bool waveFlag = false;
    [SerializeField]
    public GameObject staticWaveIndicator;

    [SerializeField]
    public GameObject waveIndicator;
    [SerializeField]
    public GameObject waveText;
    [SerializeField]
    public GameObject waveTextNumber;

    [Space(10f)]

    [SerializeField]
    public GameObject nextWaveProgressBar;
    /// <summary>
    /// In seconds; a value of zero makes the countdown end on its first frame.
    /// </summary>
    [SerializeField]
    public float nextWaveTimer;


    [Space(10f)]
    [SerializeField]
    public GameObject gameOverObject;
    [SerializeField]
    public GameObject gameOverText;

    /// <summary>
    /// Scratch value shared by SpawnWave and CheckWithin.
    /// </summary>
    private int tempRound;


    private bool timerEnabled = false;
    private float timer;

    void Start()
    {
        // GetComponentInChildren also searches this object; without any BoxCollider this line
        // throws.
        bco = GetComponentInChildren<BoxCollider>().gameObject;


        nextWaveProgressBar.SetActive(false);
        gameOverObject.SetActive(false);
        // Arms the first countdown; AutoStartWave only acts while waveStartReady is already true.
        PrepareNextRound();        
    }

    /// <summary>
    /// The four values are read in the order they are written: bool, int, bool, float.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(waveStartReady);
            stream.SendNext(currentWave);
            stream.SendNext(nextWaveProgressBar.activeSelf);
            stream.SendNext(nextWaveProgressBar.GetComponent<Slider>().value);
        }
        if (stream.IsReading)
        {
            // The master discards the wave values but must still read them to keep the stream in
            // step.
            if (!PhotonNetwork.IsMasterClient)
            {
                waveStartReady = (bool)stream.ReceiveNext();
                currentWave = (int)stream.ReceiveNext();

            }
            else
            {
                stream.ReceiveNext();
                stream.ReceiveNext();
            }
            // The progress bar state is applied on every reading client, master included.
            nextWaveProgressBar.SetActive((bool)stream.ReceiveNext());
            nextWaveProgressBar.GetComponent<Slider>().value = (float)stream.ReceiveNext();
        }
    }

    // Update is called once per frame
    void Update()
    {

        WaveManager();
        Timer();
        GameStatus();
    }

    private void OnTriggerEnter(Collider other)
    {

        if (other.tag == "Player")
        {
            // Only the master starts waves; the others get the new flags through the stream.
            if (PhotonNetwork.IsMasterClient)
            {
                AutoStartWave();
            }
        }
    }    

    private void WaveManager()
    {
        // Runs every frame between waves; WaveSaveHighScore writes only on a new best. Clearing
        // waveFlag lets the next wave play its animation.
        if (waveStartReady)
        {
            WaveSaveHighScore(currentWave);
            waveFlag = false;
        }
        else
        {
            // waveFlag makes the animation play once per wave, including wave 0 at load.
            if (!waveFlag)
            {
                waveFlag = true;
                WaveAnimation(currentWave);
            }
        }

        if (PhotonNetwork.IsMasterClient)
        {
            GameObject[] currentEnemies = GameObject.FindGameObjectsWithTag("Enemy");
            currentEnemiesCount = currentEnemies.Length;
            // Counts as cleared only after a spawn; !waveStartReady stops PrepareNextRound from
            // rerunning every frame.
            if (currentEnemiesCount <= 0 && hasSpawned && !waveStartReady)
            {
                waveStartReady = true;
                PrepareNextRound();

            }

            // Wave 0 spawns nothing and never sets hasSpawned, so this keeps calling SpawnWave
            // without effect.
            if (gamemode == "Wave" && !hasSpawned)
            {
                SpawnWave(currentWave);
            }
        }



        if (bco != null)
        {
            // With autoStartWaves the trigger stays hidden and only the countdown starts waves.
            if (autoStartWaves) { bco.SetActive(false); }
            else
            {
                bco.SetActive(waveStartReady);
            }
        }
        else
        {
            Debug.Log("BoxColliderObject [BCO] IS NULL");
        }
    }

    private void PrepareNextRound()
    {
        nextWaveProgressBar.SetActive(true);
        timerEnabled = true;
    }

    /// <summary>
    /// For example, with nextWaveTimer at 10 the slider fills from 0 to 1 over ten seconds, then
    /// the bar hides and the timer resets.
    /// </summary>
    private void Timer()
    {
        if (timerEnabled)
        {
            if (timer < nextWaveTimer)
            {
                timer += Time.deltaTime;
                nextWaveProgressBar.GetComponent<Slider>().value = (timer / nextWaveTimer);
            }
            else
            {
                nextWaveProgressBar.SetActive(false);
                AutoStartWave();
                timerEnabled = false;
                timer = 0.0f;
            }
        }
    }

    /// <summary>
    /// The waveStartReady guard means that when both the trigger and the countdown fire, only one
    /// wave starts.
    /// </summary>
    void AutoStartWave()
    {
        if (waveStartReady)
        {
            waveStartReady = false;
            gamemode = "Wave";
            currentWave += 1;
            hasSpawned = false;
        }
    }

    void CheckWithin(bool checkAgain = true)
    {

        // Wraps tempRound into the spawn point range by repeated subtraction through Repeat, e.g.
        // with 4 points 9 becomes 5, then 1, and 4 becomes 0.
        if (tempRound >= enemySpawnPoints.path_objs.Count)
        {
            tempRound -= enemySpawnPoints.path_objs.Count;
        }
        else
        {
            checkAgain = false;
        }

        if (checkAgain)
        {
            Repeat();
        }
    }
    /// <summary>
    /// Calls CheckWithin again until tempRound is in range; needs at least one spawn point.
    /// </summary>
    void Repeat()
    {
        CheckWithin();
    }

    void SpawnWave(int wave)
    {
        // Enemy i goes to point i wrapped; for example, wave 6 with 4 points uses 0, 1, 2, 3, 0,
        // 1.
        for (var i = 0; i < wave; i++)
        {
            tempRound = i;
            CheckWithin();
            if (tempRound < enemySpawnPoints.path_objs.Count)
            {
                // The prefab is loaded by its name under a "PhotonPrefabs" folder.
                PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", enemyPrefab_1.name), enemySpawnPoints.path_objs[tempRound].position, Quaternion.identity);
            }
            // Set on the last iteration only.
            if (i == wave - 1)
            {
                hasSpawned = true;
            }

        }
    }

    void WaveAnimation(int wave)
    {
        waveIndicator.GetComponent<Animator>().SetTrigger("Play");
        waveText.GetComponent<Text>().text = "Wave";
        waveTextNumber.GetComponent<Text>().text = wave.ToString();

        // The persistent indicator appears from wave 1 on and is never shown for wave 0.
        if (!staticWaveIndicator.activeSelf && wave > 0)
        {
            staticWaveIndicator.SetActive(true);
        }
        staticWaveIndicator.GetComponent<Text>().text = wave.ToString();
    }

    void WaveSaveHighScore(int wave)
    {
        // GetInt returns 0 when no highscore was saved.
        var highscore = PlayerPrefs.GetInt("Highscore");
        // Rewritten each waiting frame, so game over shows the last wave reached.
        gameOverText.GetComponent<Text>().text = wave.ToString() + " waves";

        if (wave > highscore)
        {
            PlayerPrefs.SetInt("Highscore", wave);
            PlayerPrefs.Save();
        }
    }



    void GameStatus()
    {
        GameObject player = FindLocalPlayer();
        GameObject player_two = FindLocalPlayer(true);

        // Needs both players, so without a remote player game over never shows.
        if (player != null && player_two != null)
        {
            if (!player.GetComponent<PlayerController>().Alive && !player_two.GetComponent<PlayerController>().Alive)
            {
                gameOverObject.SetActive(true);
                player.GetComponent<PlayerController>().JoystickCanvas.SetActive(false);
                player_two.GetComponent<PlayerController>().JoystickCanvas.SetActive(false);

            }
        }
    }

    /// <summary>
    /// Returns the last matching "Player" object, or null when none matches; of remote ones the last
    /// living one, else the first. Every such object needs a PhotonView.
    /// </summary>
    GameObject FindLocalPlayer(bool findRemotePlayerInstead = false)
    {
        // For example, with remote players dead, alive, dead, the first is taken while tmp is
        // null, then the living one; the third dead one is skipped.
        GameObject[] foundPlayers = GameObject.FindGameObjectsWithTag("Player");
        GameObject tmp = null;
        foreach (GameObject g in foundPlayers)
        {
            if (g.GetComponent<PhotonView>().IsMine)
            {
                if (!findRemotePlayerInstead)
                {
                    tmp = g;
                }
            }
            else
            {
                if (findRemotePlayerInstead && (tmp == null || g.GetComponent<PlayerController>().Alive))
                {
                    tmp = g;
                }
            }
        }
        return tmp;
    }
}

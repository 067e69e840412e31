/*
 * Holds the car definitions, the selected car index and the coin balance, and saves the index, the
 * balance and each car's bought flag in PlayerPrefs. Setting carIndex clamps it and calls
 * ChangeCar, which replaces every car in the current platform's queue with the new prefab. Setting
 * points keeps it at zero or above and refreshes both coin texts. Update shows the "new car"
 * markers whenever any unbought car with a positive cost is affordable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CarDefinition
{
    public GameObject prefab;
    public bool canDestroyTrains;
    public string name;
    public int cost;
    public bool wasBought;
    public Sprite sprite;
    public Color destroyColor;
}

public class CurrentCarManager : MonoBehaviour
{
    /// <summary>
    /// Used as the balance when no "Money" key has been saved.
    /// </summary>
    public static readonly int StartingMoney = 1000;

    private static CurrentCarManager instance;
    private bool destroyed = false;

    public Text inGameCoinsDisplay;
    public Text shopCoinsDisplay;

    public Image newCarOne;
    public Image newCarTwo;
    public Image previewCar;

    [Header("References")]
    [Space(10)]
    public List<CarDefinition> avaialableCars = new List<CarDefinition>();

    public static CurrentCarManager Instance
    {
        get
        {
            if (instance == null)
            {
                var inst = FindObjectOfType<CurrentCarManager>();
                if (inst != null && !inst.destroyed)
                    instance = inst;
            }

            return instance;
        }
        private set
        {
            instance = value;
        }
    }

    private int _carIndex;
    public int carIndex
    {
        get { return _carIndex; }
        set
        {
            // The backing field starts at 0, so a saved index of 0 never reaches ChangeCar here. A
            // value out of range is clamped; with five cars, for example, setting 8 stores 4.
            if (_carIndex != value)
            {
                _carIndex = value;

                if (_carIndex < 0)
                {
                    _carIndex = 0;
                }

                if (_carIndex >= avaialableCars.Count)
                {
                    _carIndex = avaialableCars.Count - 1;
                }

                PlayerPrefs.SetInt("Car", _carIndex);
                ChangeCar();
            }
        }
    }

    public bool isNewCarAvailable()
    {
        // Check if the next car is boughtable
        for (int i = 0; i < avaialableCars.Count; i++)
        {
            // A cost of zero or less never counts, so free cars never light the markers.
            if (!avaialableCars[i].wasBought && avaialableCars[i].cost > 0 && avaialableCars[i].cost <= _points)
            {
                return true;
            }
        }
        return false;
    }

    private int _points;
    public int points
    {
        get { return _points; }
        set
        {
            // An unchanged value skips UpdateMoney. If the saved balance is 0, assigning it in
            // Start changes nothing, which is why Start then calls UpdateMoney itself.
            if (_points != value)
            {
                _points = value;

                if (_points < 0)
                {
                    _points = 0;
                }

                UpdateMoney();

                PlayerPrefs.SetInt("Money", _points);
            }
        }
    }

    private void UpdateMoney()
    {
        inGameCoinsDisplay.text = _points.ToString();
        shopCoinsDisplay.text = _points.ToString();
    }

    public CarDefinition GetCurrentCarDefinition()
    {
        return avaialableCars[_carIndex];
    }

    public GameObject GetCurrentCarPrefab()
    {
        return avaialableCars[_carIndex].prefab;
    }

    private void ChangeCar()
    {
        List<GameObject> newQueue = new List<GameObject>();
        // New cars are created at each old car's position and rotation before the old ones are
        // destroyed, and the list is replaced only after both loops, so the queue keeps its order
        // and count.
        foreach (GameObject carObject in GameManager.Instance.GetCurrentPlatform().carQueue)
        {
            var newCar = Instantiate(GetCurrentCarPrefab(), carObject.transform.position, carObject.transform.rotation, GameManager.Instance.carQueueParent);
            newQueue.Add(newCar);
        }

        foreach (GameObject carObject in GameManager.Instance.GetCurrentPlatform().carQueue)
        {
            Destroy(carObject);
        }

        previewCar.sprite = GetCurrentCarDefinition().sprite;
        GameManager.Instance.GetCurrentPlatform().carQueue = newQueue;
    }

    // Use this for initialization
    void Start()
    {
        // Assigning carIndex here can call ChangeCar, so GameManager's current platform must
        // already exist when Start runs.
        carIndex = PlayerPrefs.GetInt("Car", 0);
        points = PlayerPrefs.GetInt("Money", StartingMoney); // Start with $1000 initially

        // Starts at 1, so the first car's bought flag is never loaded from PlayerPrefs; the same
        // holds in ResetBoughtCars.
        for (int i = 1; i < avaialableCars.Count; ++i)
        {
            int boughtInt = PlayerPrefs.GetInt("Car" + i, 0);
            avaialableCars[i].wasBought = boughtInt > 0;
        }


        UpdateMoney();
    }

    public void ResetBoughtCars()
    {
        // Clears only the saved flags; wasBought on the definitions keeps its value until Start
        // loads the flags again.
        for (int i = 1; i < avaialableCars.Count; ++i)
        {
            PlayerPrefs.SetInt("Car" + i, 0);
        }
    }

    public bool TryConfirmPurchase(int amount)
    {
        // An amount equal to the balance succeeds; for example, spending 1000 with 1000 leaves 0
        // and returns true.
        if (points >= amount)
        {
            points -= amount;
            return true;
        }
        else
        {
            return false;
        }
    }

    public void SetCarBought(int index, bool bought)
    {
        avaialableCars[index].wasBought = bought;
        // Saved as 1 or 0 under "Car" plus the index, which Start reads back as wasBought for
        // indexes 1 and up.
        PlayerPrefs.SetInt("Car" + index, bought ? 1 : 0);

    }

    // Update is called once per frame
    void Update()
    {
        bool newCarAvailable = isNewCarAvailable();
        newCarOne.gameObject.SetActive(newCarAvailable);
        newCarTwo.gameObject.SetActive(newCarAvailable);
    }
}

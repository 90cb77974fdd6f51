using UnityEngine;
using UnityEngine.UI;

namespace DevMode
{
    public class ResourceViewer: MonoBehaviour
    {
        public InputField path;
        public Image target;

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(delegate
            {
                var res = Resources.Load<Sprite>(path.text);
                
                // A missing path or non-sprite asset leaves the current image unchanged.
                if (res != null) target.sprite = res;
            });
        }
    }
}

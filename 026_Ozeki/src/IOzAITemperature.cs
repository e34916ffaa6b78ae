namespace Ozeki
{
    /// <summary>
    /// A model whose creativity (sampling temperature) a chat bot can set; a negative value
    /// leaves it to the model.
    /// </summary>
    public interface IOzAITemperature
    {
        void SetTemperature(float temperature);
    }
}

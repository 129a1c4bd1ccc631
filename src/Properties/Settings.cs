namespace GatewayDataBase.Properties {
}

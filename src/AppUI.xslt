<?xml version="1.0" encoding="utf-8"?>
<!-- BriveVo: o CorelDRAW aplica este XSLT à configuração da interface ao carregar Addons\BriveVo\.
     Declara o painel (docker) com BriveVo.DockerUI dentro e o comando que o mostra, listado em
     Janela > Dockers. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" encoding="UTF-8" indent="yes"/>

  <!-- O resto da configuração passa sem mudança. -->
  <xsl:template match="node()|@*">
    <xsl:copy>
      <xsl:apply-templates select="node()|@*"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="uiConfig/items">
    <xsl:copy>
      <xsl:apply-templates select="node()|@*"/>
      <!-- Comando que mostra/esconde o painel (guid = IconeBarra.GuidBotao); a categoria o lista em Janela > Dockers. -->
      <itemData guid="1c78f5ac-a6fd-4f5c-9436-77db8f053ebf" type="checkButton"
                check="*Docker('6b4c7dfc-1f72-45de-9352-ac83ef6d9dd4')"
                dynamicCategory="2cc24a3e-fe24-4708-9a74-9c75406eebcd"
                userCaption="BriveVo" enable="true"/>
      <!-- Conteúdo do painel: o CorelDRAW cria BriveVo.DockerUI(app) do BriveVo.dll. -->
      <itemData guid="3fd7a37a-4919-40bf-80c4-d6e31cd13b83" type="wpfhost"
                hostedType="Addons\BriveVo\BriveVo.dll,BriveVo.DockerUI" enable="true"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="uiConfig/dockers">
    <xsl:copy>
      <xsl:apply-templates select="node()|@*"/>
      <dockerData guid="6b4c7dfc-1f72-45de-9352-ac83ef6d9dd4" userCaption="BriveVo">
        <container>
          <item dock="fill" guidRef="3fd7a37a-4919-40bf-80c4-d6e31cd13b83"/>
        </container>
      </dockerData>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>

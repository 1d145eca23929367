<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:p="http://schema.dorveren.com/ICM/1" exclude-result-prefixes="p">
  <xsl:output method="xml" indent="yes"/>
  <xsl:param name="datetime"/>
  <xsl:param name="BODID"/>
  <xsl:param name="DISPLAYID"/>
  <xsl:param name="ApplicationProduct"/>
  <xsl:template match="/">
    <SyncProductInformation xmlns="http://schema.dorveren.com/ICM/1">
      <ApplicationArea>
        <Sender>
          <LogicalID><xsl:value-of select="$DISPLAYID"/></LogicalID>
          <ComponentID><xsl:value-of select="$ApplicationProduct"/></ComponentID>
        </Sender>
        <CreationDateTime><xsl:value-of select="$datetime"/></CreationDateTime>
        <BODID><xsl:value-of select="$BODID"/></BODID>
      </ApplicationArea>
      <DataArea>
        <xsl:copy-of select="p:Product"/>
      </DataArea>
    </SyncProductInformation>
  </xsl:template>
</xsl:stylesheet>
